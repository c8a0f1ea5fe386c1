/*
 * Copies the value stored under a named key in the WorkflowParameters extension into
 * VariableValue. If the extension is absent, VariableValue is left unset.
 */
using System;
using System.Activities;

namespace EvnoLiaActivities.General
{
	public class ReadParameters : EvnoLiaNativeActivity
	{
		[RequiredArgument] public InArgument<string> VariableName
		{
			get;
			set;
		}

		[RequiredArgument] public OutArgument<object> VariableValue
		{
			get;
			set;
		}

		protected override void Execute(NativeActivityContext context)
		{
			try
			{
				base._Context = context;
				base.OutputStatus(base.ActivityInfo());

				if (base._Context.GetExtension<WorkflowParameters>() != null)
				{
					// The name read from VariableName is the key into Data. An exception from the
					// lookup, such as for an unknown name, is reported and rethrown.
					VariableValue.Set(base._Context, base._Context.GetExtension<WorkflowParameters>().Data[VariableName.Get(base._Context)]);
				}
			}
			catch (Exception e)
			{
				base.UnhandledError(e);
				throw;
			}
		}
	}
}
