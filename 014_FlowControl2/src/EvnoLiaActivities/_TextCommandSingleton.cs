namespace EvnoLiaActivities
{
    /// <summary>
    /// Very basic implementation of singleton pattern used to hold text commands
    /// </summary>
    public sealed class TextCommandSingleton
    {
        private static readonly TextCommandSingleton instance = new TextCommandSingleton();
        public string Command;

        private TextCommandSingleton()  {  }

        public static TextCommandSingleton Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
