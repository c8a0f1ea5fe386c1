/*
 * Shows a bar for the current step and an overall bar whose value is a stored base plus the step's
 * completion scaled by its percentage share of the whole; ResetState zeroes both.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvnoLia.Views
{
  /// <summary>
  /// Interaction logic for ProgressView.xaml
  /// </summary>
  public partial class ProgressView : UserControl
  {
    public ProgressView()
    {
      InitializeComponent();
    }

    public void ResetState()
    {
      lblOverall.Content = "Overall";
      lblOverallBase.Content = "0";
      lblOverallPct.Content = "0%";

      lblSmallStep.Content = "Individual Step Completion";
      lblSmallStepPct.Content = "0%";

      prgOverall.Value = 0;
      prgSmallStep.Value = 0;
    }

    public void OnWorkflowProgressMessage(string Description, double StepCompletion, double StepProportion)
    {
      lblSmallStep.Content = Description;

      // A small step that does not move forward starts a new step, so the overall base is taken over.
      if (StepCompletion <= prgSmallStep.Value)
        lblOverallBase.Content = prgOverall.Value;

      prgSmallStep.Value = StepCompletion;
      lblSmallStepPct.Content = StepCompletion.ToString() + "%";

      // Scales the step by its share: completion 50 with proportion 20 gives 10, so a base of 30
      // shows 40.
      var temp = StepCompletion * (StepProportion / 100.0);
      // A finished step that brings the total to 99 or more gets one extra point before
      // truncation: base 66, proportion 33.5, completion 100 gives 34.5, truncated to 34, so the
      // bar shows 100.
      if (Convert.ToDouble(lblOverallBase.Content) + temp >= 99.0 && StepCompletion == 100)
        temp += 1;

      temp = Math.Truncate(temp);

      prgOverall.Value = Convert.ToDouble(lblOverallBase.Content) + temp;
      lblOverallPct.Content = prgOverall.Value.ToString() + "%";
    }
  }
}
