/*
 * Pairs nano codes with their reversed-string counterparts and adjusts their counts. Codes are
 * looked up in SortedLists by code string, so a reverse is found by reversing the string and
 * indexing with it. A missing key yields null. The helpers resolve a class name to a class key,
 * filter the codes of that class, pair each with its reverse, remove a fraction of a code's count
 * from its smaller reverse, and order pairs by forward count. The lookup helpers report failures
 * through m_Error and m_ICCCReturnState and return -1 or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviTo.IO;
using TalviTo.IO.ConfigIP;


namespace TalviTo.NanoScout.StringCalling
{
    /// <summary>
    /// Holds a forward code and the code whose string is its reverse. Both start null and are set
    /// by FindInvCodePairs. For a palindromic code both refer to the same object.
    /// </summary>
    public class InvCodePair
    {
        private NanoCode m_Fwd;
        private NanoCode m_Rev;

        public InvCodePair()
        {
            m_Fwd = null;
            m_Rev = null;
        }

        public NanoCode Fwd
        {
            get { return m_Fwd; }
            set { m_Fwd = value; }
        }

        public NanoCode Rev
        {
            get { return m_Rev; }
            set { m_Rev = value; }
        }
    }

    /// <summary>
    /// Lane processor
    /// </summary>
    public partial class NanoLaneProcessor
    {
        /// <summary>
        /// Outcome of the last helper call, set alongside m_Error on each failure.
        /// </summary>
        private ICCCReturnState m_ICCCReturnState;
        private ICCCKey m_ICCCSettings;
        private string m_Error;
        private int m_MinFwdCnt;

        // Constructor
        public NanoLaneProcessor()
        {
            m_ICCCReturnState = ICCCReturnState.Undefined;
            m_ICCCSettings = null;
            m_Error = "";
            m_MinFwdCnt = 100;
        }

        #region public properties
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        public ICCCKey ICCCSettings
        {
            get { return m_ICCCSettings; }
            set { m_ICCCSettings = value; }
        }
        #endregion public properties

        private int FindCodeClassKey(SortedList codeClasses, string className)
        {
            int i, resKey;
            bool found;
            NanoCodeClass ncc;

            if (codeClasses == null || className == null)
            {
                m_Error = "input code class list or class name cannot be null";
                m_ICCCReturnState = ICCCReturnState.InvliadInput;
                return -1;
            }
            if (codeClasses.Count < 1)
            {
                m_Error = "No codes to search";
                m_ICCCReturnState = ICCCReturnState.InvliadInput;
                return -1;
            }
            // find code class key that corresponds to controls 
            resKey = 0;
            found = false;

            // The loop does not stop at a match, so with duplicate names (compared
            // case-insensitively in the current culture) the last class in list order wins.
            for (i = 0; i < codeClasses.Count; i++)
            {
                ncc = (NanoCodeClass)codeClasses.GetByIndex(i);
                if (ncc.Name.Equals(className, StringComparison.CurrentCultureIgnoreCase))
                {
                    found = true;
                    resKey = ncc.Key;
                }
            }
            if (found == false)
            {
                m_Error = string.Format("Code class key not found - {0}", className);
                m_ICCCReturnState = ICCCReturnState.InvliadInput;
                return -1;
            }

            m_ICCCReturnState = ICCCReturnState.Success;
            return resKey;

        }

        private ArrayList FindCodesByKey(SortedList srcCodes, int codeClassKey)
        {
            int i;
            NanoCode code;
            ArrayList resCodes = new ArrayList();

            if (srcCodes == null)
            {
                m_Error = "input code list cannot be null";
                m_ICCCReturnState = ICCCReturnState.InvliadInput;
                return null;
            }

            // Matches keep the list's key order. No match gives an empty list with Success, not an
            // error.
            for (i = 0; i < srcCodes.Count; i++)
            {
                code = (NanoCode)srcCodes.GetByIndex(i);
                if (code.ClassKey == codeClassKey)
                {
                    resCodes.Add(code);
                }
            }
            m_ICCCReturnState = ICCCReturnState.Success;
            return resCodes;
        }
        private ArrayList FindInvCodePairs(SortedList srcCodes, ArrayList fwdCodes)
        {
            int i;
            NanoCode fwdCode, invCode;
            InvCodePair invPair;
            ArrayList invCodePairs = new ArrayList();

            if (srcCodes == null || fwdCodes == null)
            {
                m_Error = "input code lists cannot be null";
                m_ICCCReturnState = ICCCReturnState.InvliadInput;
                return null;
            }


            for (i = 0; i < fwdCodes.Count; i++)
            {
                fwdCode = (NanoCode)fwdCodes[i];
                // The whole call fails on the first forward code that has no reverse, and pairs
                // already built are discarded.
                invCode = (NanoCode)srcCodes[Reverse(fwdCode.Code)];
                if (invCode == null)
                {
                    m_Error = "Reverse code not found for - " + fwdCode.Code;
                    m_ICCCReturnState = ICCCReturnState.InvliadInput;
                    return null;
                }

                invPair = new InvCodePair();
                invPair.Fwd = fwdCode;
                invPair.Rev = invCode;
                invCodePairs.Add(invPair);
            }

            return invCodePairs;
        }

        private bool RemoveInverseCounts(SortedList nanoCodes, double inverseRate)
        {
            int i, val;
            NanoCode refCode, curInv;
            double inverseCount;
            // given a list of codes, find the inverse in the list, and remove
            // storg fract of refCounts from inverse - Scannos
            for (i = 0; i < nanoCodes.Count; i++)
            {
                refCode = (NanoCode)nanoCodes.GetByIndex(i);
                string rev = Reverse(refCode.Code);
                curInv = (NanoCode)nanoCodes[rev];
                // Only the larger code of a pair acts as reference. Counts change in place as the
                // loop runs, so ties are settled by list order. For example, with both counts at
                // 100 and rate 0.1, the earlier code cuts the later one to 90; that one then falls
                // below 100 and is skipped. A palindrome is its own reverse and loses a fraction
                // of its own count.
                if (curInv == null || refCode.ValidCount < curInv.ValidCount)
                    continue;

                // Example: reference 200, reverse 30, rate 0.1 gives 20 and leaves 10. Rate 0.2
                // gives 40, and the negative result is clamped to 0. Math.Round defaults to
                // round-half-to-even, so 2.5 becomes 2.
                inverseCount = refCode.ValidCount * inverseRate;
                val = (int)Math.Round(inverseCount);

                val = curInv.ValidCount - val;

                val = val >= 0 ? val : 0;
                curInv.ValidCount = val;
            }
            return true;
        }

        private string Reverse(string str)
        {
            int i, k;

            char[] tempCharArray = str.ToCharArray();
            for (i = 0; i < str.Length; i++)
            {
                // k = -(i+1) picks index Length-1-i, so "ACGT" becomes "TGCA". A null string
                // throws.
                k = (i + 1) * -1;
                tempCharArray[i] = str[str.Length + k];
            }

            return new string(tempCharArray);
        }

        private bool SortInvCodePairs(ArrayList invCodePairs)
        {
            int i, k;
            int end = invCodePairs.Count;
            InvCodePair[] sortedPairs = new InvCodePair[end];
            int[] forwardCnts = new int[end];

            for (i = 0; i < end; i++)
            {
                InvCodePair pair = (InvCodePair)invCodePairs[i];
                sortedPairs[i] = pair;
                forwardCnts[i] = pair.Fwd.ValidCount;
            }

            // Array.Sort orders the keys ascending and moves the pairs with them. Copying back
            // from the end makes the list descending by forward count, so counts 5, 20, 10 end as
            // 20, 10, 5. Array.Sort is not stable, so the order of equal counts is not fixed.
            Array.Sort(forwardCnts, sortedPairs);
            for (i = 0, k = end - 1; i < end; i++, k--)
            {
                invCodePairs[i] = sortedPairs[k];
            }

            return true;
        }

    }
}
