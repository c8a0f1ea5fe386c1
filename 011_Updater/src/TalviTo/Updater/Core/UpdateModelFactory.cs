namespace TalviTo.Updater.Core
{
    /// <summary>
    /// Hands the updater program its update model.
    /// </summary>
    public static class UpdateModelFactory
    {
        /// <summary>
        /// Always returns the same shared instance, so the model's state persists between uses.
        /// </summary>
        public static IUpdateModel CreateMixed()
        {
            return MixedUpdateModel.Instance;
        }
    }
}
