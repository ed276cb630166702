/*
 * Declares a single lookup that maps a string identifier to its text.
 */
namespace ElreVel.Strings
{
  public interface IHandleStrings
  {
    string Get(string sID);
  }
}
