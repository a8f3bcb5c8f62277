/*
 * Contract for an object exposing readable and writable LanguageSourceData.
 */
namespace I2.Loc
{
	public interface ILanguageSource
	{
		LanguageSourceData SourceData { get; set;}
	}
}
