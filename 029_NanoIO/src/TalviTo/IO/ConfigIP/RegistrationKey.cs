/*
 * Holds the radius, multiplier and flag options for registration as public fields, with a default
 * constructor and a field-by-field copy constructor.
 */
namespace TalviTo.IO.ConfigIP {
  //=========================================================================================================
  // Class definition
  //=========================================================================================================
  public class RegistrationKey {
    //-------------------------------------------------------------
    // Members
    //-------------------------------------------------------------
    public bool EnableResearch;
    public double PassRadiusCleanup;
    public double SearchRadiusCleanup;
    public double SearchRadiusInitial;
    public double SearchRadiusMax;
    public double FocusFieldIntensityMultiplier;
    public bool StartWithPreDefTransforms;

    /// <summary>
    /// Only StartWithPreDefTransforms is set here, and it is set to its language default; every
    /// other field also starts at its default, false for EnableResearch and 0.0 for each radius and
    /// the multiplier.
    /// </summary>
    public RegistrationKey() {
      StartWithPreDefTransforms = false;
    }

    /// <summary>
    /// Copies all seven fields one by one, so the two objects share no state afterwards; a null
    /// argument throws NullReferenceException.
    /// </summary>
    public RegistrationKey(RegistrationKey obj) {
      EnableResearch = obj.EnableResearch;
      PassRadiusCleanup = obj.PassRadiusCleanup;
      SearchRadiusCleanup = obj.SearchRadiusCleanup;
      SearchRadiusInitial = obj.SearchRadiusInitial;
      SearchRadiusMax = obj.SearchRadiusMax;
      FocusFieldIntensityMultiplier = obj.FocusFieldIntensityMultiplier;
      StartWithPreDefTransforms = obj.StartWithPreDefTransforms;
    }
  }
}
