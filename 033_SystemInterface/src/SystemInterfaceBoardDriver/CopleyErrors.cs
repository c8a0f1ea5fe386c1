/*
 * Keeps its own copy of a list of Copley devices, so later changes to the caller's list don't
 * reach it, and prints the devices joined by single spaces.
 */
using System.Collections.Generic;

namespace SystemInterfaceBoardDriver
{
    public class CopleyErrors
    {
        public CopleyErrors()
        {
            Errors = new List<COPLEY_DEVICE>();
        }

        public CopleyErrors( List<COPLEY_DEVICE> errors )
        {
            Errors = new List<COPLEY_DEVICE>();
            foreach ( var error in errors )
                Errors.Add( error );
        }

        public List<COPLEY_DEVICE> Errors { get; private set; }

        public override string ToString()
        {
            var result = string.Empty;
            foreach ( var err in Errors )
            {
                result += err;
                result += " ";
            }
            // Drops the trailing space left after the last device; an empty list returns an empty
            // string.
            if ( result.Length > 0 )
                return result.Substring( 0, result.Length - 1 );
            return result;
        }
    }
}
