namespace Mathematics
{
  internal partial class Functions
  {
  }
}
