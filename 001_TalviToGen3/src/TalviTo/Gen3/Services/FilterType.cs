/*
 * Names the record fields, from assay name to user name, that a filter can select.
 */
namespace TalviTo.Gen3.Services
{
	public enum FilterType
	{
		AssayName,
		AssayType,
		CodeSetName,
		CardBarcode,
		RunName,
		SampleName,
		ProjectName,
		UserName
	}
}
