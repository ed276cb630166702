/*
 * Test implementation that returns each requested identifier unchanged as its text.
 */
namespace ElreVel.Strings
{
  public class MockStringHandler : IHandleStrings
  {
    public string Get(string sID)
    {
      return sID;
    }
  }
}
