/*
 * Token kinds an HTML tokenizer yields; comments give punctuation tokens' text.
 */
namespace HtmlToXamlConvert
{
	internal enum HtmlTokenType
	{
		OpeningTagStart,
		// <
		ClosingTagStart,
		// </
		TagEnd,
		// >
		EmptyTagEnd,
		// />
		EqualSign,
		// =
		Name,
		Atom,
		Text,
		Comment,
		EOF
		// end of file
	}
}
