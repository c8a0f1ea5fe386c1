/*
 * Mail setting tags, from SMTPServer at 0 through Subject at 6.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsEmail
	{
		SMTPServer,
		SMTPPort,
		AddressFrom,
		AddressTo,
		AddressCC,
		AddressBcc,
		Subject
	}
}
