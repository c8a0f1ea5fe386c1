/*
 * Holds a reporter library: code classes keyed by integer and codes keyed by string, both kept in
 * key order by SortedList. It also stores the backbone type, spot count, base-pair count and date,
 * and derives a short key string from the spot count and backbone.
 */
using System.Collections.Generic;
using System.Collections;
using TalviTo.IO.Constants;

namespace TalviTo.IO
{
    public class NanoReporterLibrary
    {
        private SortedList<int, NanoCodeClass> m_Classes;
        private SortedList<string, NanoCode> m_Codes;
        private NanoBackboneType m_Backbone;
        private int m_NSpot;
        private int m_NBasePair;
        private string m_Date;

        public NanoReporterLibrary()
        {
            //  dictionary is sorted by the key
            m_Classes = new SortedList<int, NanoCodeClass>();
            m_Codes = new SortedList<string, NanoCode>();
            // A new library starts with backbone DV1, 6 spots, 1100 base pairs and an empty date.
            m_Backbone = NanoBackboneType.DV1;
            m_NSpot = 6;
            m_NBasePair = 1100;
            m_Date = "";
        }

        //  copy constructor
        public NanoReporterLibrary(NanoReporterLibrary library)
        {
            // New list instances are built from the source lists, so adding or removing keys in
            // the copy leaves the source's key sets unchanged. The stored NanoCodeClass and
            // NanoCode values go into the new lists as they are.
            m_Classes = new SortedList<int, NanoCodeClass>(library.m_Classes);
            m_Codes = new SortedList<string, NanoCode>(library.m_Codes);
            m_Backbone = library.m_Backbone;
            m_NSpot = library.m_NSpot;
            m_NBasePair = library.m_NBasePair;
            m_Date = library.m_Date;
        }

        //  list of code classes
        public SortedList<int, NanoCodeClass> Classes
        {
            get { return this.m_Classes; }
            // The setter replaces the whole list and accepts null.
            set { this.m_Classes = value; }
        }

        //  list of codes
        public SortedList<string, NanoCode> Codes
        {
            get { return this.m_Codes; }
            set { this.m_Codes = value; }
        }
        //  backbone
        public NanoBackboneType BackboneType
        {
            get { return this.m_Backbone; }
            set { this.m_Backbone = value; }
        }

        //  nBasePair
        public int NBasePair
        {

            get { return this.m_NBasePair; }
            set { this.m_NBasePair= value; }
        }
        //  nSpot
        public int NSpot
        {

            get { return this.m_NSpot; }
            set { this.m_NSpot = value; }
        }

        //  date
        public string Date
        {
            get { return this.m_Date; }
            set { this.m_Date = value; }
        }

        //  create the APF key for this library
        public string ToAPFKey()
        {
            // The backbone is formatted by its enum name, so the defaults give "n6_vDV1".
            return $"n{m_NSpot}_v{m_Backbone}";
        }

    }
}
