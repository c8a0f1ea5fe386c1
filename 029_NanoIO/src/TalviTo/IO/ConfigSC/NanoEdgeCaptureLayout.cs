/*
 * Edge capture layouts. UseConstant follows 13 implicitly and becomes 14, so FastEthernet_v2
 * through Glossy3SlitGlossy take 15 to 19, while the Alg, Glossy and BackToBack names alias Gen3
 * values.
 */
namespace TalviTo.IO.ConfigSC {
  public enum NanoEdgeCaptureLayout {
    Undefined          = 0,
    Gen1SameLane       = 0x1,
    Gen1NeighborLanes  = 0x2,
    Gen3StraightLanes  = 10,
    Gen3NoNS           = 11,
    Gen3GlueSlits      = 12,
    Gen3GlossyRectangle= 13,
    UseConstant,
    FastEthernet_v2,
    FastEthernet_v3,
    FastEthernet_v4,
    IcyGlossy,
    Glossy3SlitGlossy,
    Alg11 = Gen3NoNS,
    Alg12 = Gen3GlueSlits,
    BasicGlossy = Gen3GlossyRectangle,
    BackToBack = Gen3StraightLanes, BackToBackGlossy = Gen3GlossyRectangle // the service tool's (026) names
  }
}
