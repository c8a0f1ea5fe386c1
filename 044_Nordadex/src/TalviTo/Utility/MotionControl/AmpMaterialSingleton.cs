/*
 * Keeps one shared instance that holds a thread-safe map from int keys to
 * CopleyStepnet.AmpSpecificMaterial values.
 */
using System.Collections.Concurrent;

namespace TalviTo.Utility.MotionControl
{
    public sealed class AmpMaterialSingleton
    {
        private static readonly AmpMaterialSingleton _instance = new AmpMaterialSingleton();
        public ConcurrentDictionary<int, CopleyStepnet.AmpSpecificMaterial> AmpMaterial = new ConcurrentDictionary<int, CopleyStepnet.AmpSpecificMaterial>();

        /// <summary>
        /// An explicit static constructor removes beforefieldinit, so _instance is created when the
        /// type is first used.
        /// </summary>
        static AmpMaterialSingleton() { }
        private AmpMaterialSingleton() { }
        public static AmpMaterialSingleton Instance => _instance;
    }

}
