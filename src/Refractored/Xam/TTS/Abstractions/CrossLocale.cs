/*
 * Holds a locale's language, country and display name; ToString gives "language-country", or the
 * language alone when the country is blank.
 */
namespace Refractored.Xam.TTS.Abstractions
{
  public struct CrossLocale
  {
    public string Language { get; set; }
    
    public string Country { get; set; }

    public string DisplayName { get; set; }

    public override string ToString()
    {
      return Language + (string.IsNullOrWhiteSpace(Country) ? string.Empty : "-" + Country);
    }
  }
}
