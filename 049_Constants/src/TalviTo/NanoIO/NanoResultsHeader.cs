/*
 * Holds a results header made of a file-version string, one NanoAlgorithmOptions object and an
 * ArrayList of NanoParameter outputs identified by their Tag. Outputs enter through
 * AddAlgorithmOutput or the AlgorithmOutputs setter, and they are found or updated by a
 * case-insensitive tag match. FiducialCount and Registered read the fiducialCount and registered
 * entries and turn them into typed values, falling back to 0 and false. Dispose disposes the
 * options when they support it and empties the output list.
 */
using System;
using System.Collections;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;

namespace TalviTo.NanoIO
{
    public class NanoResultsHeader : IDisposable
    {
        #region Members
        private string m_FileVersion;              // version of this file

        private NanoAlgorithmOptions m_AlgOptions;
        private ArrayList m_AlgOutputs;		    
        #endregion Members

        #region Constructor
        public NanoResultsHeader()
            : base()
        {
            // Default version string held until SetFileVersion replaces it.
            m_FileVersion = "1.3";
            m_AlgOptions = new NanoAlgorithmOptions();
            m_AlgOutputs = new ArrayList();
        }
        #endregion Constructor

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_AlgOptions != null)
                {
                    // Disposes the options only if their type implements IDisposable. The
                    // reference is kept, so GetAlgorithmOptions still returns the disposed object.
                    IDisposable disposableOptions = this.m_AlgOptions as System.IDisposable;
                    if (disposableOptions != null)
                    {
                        disposableOptions.Dispose();
                    }
                }

                if (m_AlgOutputs != null)
                {
                    // Empties the outputs, so later lookups return null and the typed properties
                    // fall back to 0 and false.
                    m_AlgOutputs.Clear();
                    IDisposable disposableOutputs = this.m_AlgOutputs as IDisposable;
                    if (disposableOutputs != null)
                    {
                        disposableOutputs.Dispose();
                    }
                }
            }
        }

        public NanoAlgorithmOptions GetAlgorithmOptions()
        {
            return m_AlgOptions;
        }

        public void SetAlgorithmOptions(NanoAlgorithmOptions value)
        {
            m_AlgOptions = value;
        }

        public void AddAlgorithmOutput(NanoParameter entry)
        {            
            // Stores whatever entry.Clone() returns, not the caller's object. A null entry throws
            // NullReferenceException. Duplicate tags are accepted, but lookups only ever see the
            // first one.
            m_AlgOutputs.Add(entry.Clone());
        }

        public NanoParameter GetAlgorithmOutput(string name)
        {
            // Linear ordinal case-insensitive scan, so "FIDUCIALCOUNT" finds fiducialCount; the
            // first match wins and null means no match. The stored object itself is returned, so
            // changing it changes the header.
            foreach (NanoParameter entry in m_AlgOutputs)
            {
                if (entry.Tag.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }

        public void SetAlgorithmOutput(string name, string value)
        {
            // Updates only the first matching entry and silently does nothing if the tag is
            // absent; no entry is ever added here.
            foreach (NanoParameter entry in m_AlgOutputs)
            {
                if (entry.Tag.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    entry.Value = value;
                    break;
                }
            }
        }

        public ArrayList AlgorithmOutputs
        {
            get { return m_AlgOutputs; }
            // ArrayList.Clone makes a shallow copy, so the header gets its own list but shares the
            // element objects; a null value throws. The getter hands out the live list.
            set { m_AlgOutputs = (ArrayList)value.Clone(); }
        }

        public int FiducialCount
        {
            get
            {
                int inCount = 0;
                NanoParameter entry;
                entry = GetAlgorithmOutput(NIPOutputTags.fiducialCount.ToString());
                if (entry != null && !string.IsNullOrEmpty(entry.Value))
                {
                    // A missing entry or empty value leaves 0. Otherwise "12" gives 12, while
                    // "12.0" or "abc" throw FormatException.
                    inCount = Convert.ToInt32(entry.Value);
                }
                return inCount;
            }
        }

        public string GetFileVersion()
        {
            return m_FileVersion;
        }

        public void SetFileVersion(string value)
        {
            m_FileVersion = value;
        }

        public bool Registered
        {
            get
            {
                NanoParameter entry;
                bool boRegistered = false;
                entry = GetAlgorithmOutput(NIPOutputTags.registered.ToString());
                if (entry != null && !string.IsNullOrEmpty(entry.Value))
                {
                    string regvalue = entry.Value;
                    // Only "true" or "1", in any letter case, count as registered. "TRUE" gives
                    // true, while "0", "yes" or " 1" with a leading space give false.
                    if (!regvalue.Equals("true", StringComparison.OrdinalIgnoreCase) &&
                        !regvalue.Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        boRegistered = false;
                    }
                    else
                    {
                        boRegistered = true;
                    }
                }
                return boRegistered;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
