/*
 * Holds one named check from a workflow run: the computed and expected values as text, and whether
 * it passed. PassSpecification starts true in both constructors, so a result counts as passing
 * until a caller sets it to false.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowResult
    {
        string m_Name;
        string m_ValueComputed;
        string m_ValueExpected;
        bool m_Pass;

        public NanoWorkflowResult()
        {
            m_Pass=true;
        }

        /// <summary>
        /// Sets only the name; both value strings stay null until assigned.
        /// </summary>
        public NanoWorkflowResult(string name)
        {
            m_Name = name;
            m_Pass=true;
        }

        public string Name 
        {  
            get 
            {  return m_Name; }
            set 
            { m_Name = value; }
        }

        public string ValueComputed
        {  
            get 
            {  return m_ValueComputed; }
            set
            { m_ValueComputed=value;}
        }

        public string ValueExpected
        {
            get
            {  return m_ValueExpected;}
            set 
            {  m_ValueExpected=value; }
        }

        public bool PassSpecification
        {  
            get 
            {  return m_Pass; }
            set 
            { m_Pass = value; }
        }

    }
}
