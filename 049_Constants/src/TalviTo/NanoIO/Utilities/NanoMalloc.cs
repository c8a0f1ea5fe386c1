/*
 * Disposes every IDisposable item in a collection, skipping nulls and other items, without
 * removing anything from it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TalviTo.NanoIO.Utilities
{
    public class NanoMalloc
    {
        /// <summary>
        /// Returns false as soon as a Dispose call or the enumeration throws, leaving the later
        /// items undisposed; a null collection returns true.
        /// </summary>
        public static bool DeleteContents(ICollection collection)
        {
            try
            {
                if (collection != null)
                {
                    foreach (Object item in collection)
                    {
                        if (item != null)
                        {
                            IDisposable disp = item as IDisposable;
                            if (disp != null)
                            {
                              disp.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return (true);
        }
    }
}
