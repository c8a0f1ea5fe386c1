/*
 * Adds a named value to the Data collection of the given WorkflowParameters object, which
 * InvokeChildWorkflow can pass on to a child workflow. Errors are reported through UnhandledError
 * and rethrown.
 */
using System;
using System.Activities;


namespace EvnoLiaActivities.General
{
    public class AddParameter : EvnoLiaNativeActivity
    {
        [RequiredArgument]
        public InArgument<WorkflowParameters> Parameters { get; set; }
        [RequiredArgument]
        public InArgument<string> VariableName { get; set; }
        [RequiredArgument]
        public InArgument<object> VariableValue { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());
                // All three arguments are evaluated at execution time, so the name and value can
                // be expressions.
                Parameters.Get(_Context).Data.Add(VariableName.Get(_Context), VariableValue.Get(_Context));
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
