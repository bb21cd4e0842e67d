/// <summary>
/// Takes the place of UnityEngine.Debug in Testing when ENABLE_LOG is not defined, so a release
/// build logs nothing from there.
/// </summary>
public static class FakeDebug
{
}
