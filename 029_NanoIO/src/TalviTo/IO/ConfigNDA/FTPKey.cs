/*
 * Holds a user name and password pair; the constructor leaves both null.
 */
namespace TalviTo.IO.ConfigNDA
{
    public class FTPKey
    {
        public string User;
        public string Pwd;

        public FTPKey()
        {

        }
	}
}
