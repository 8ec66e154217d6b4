/// <summary>
/// Keeps the native library's name in one constant shared by native bindings.
/// </summary>
public static class Native
{
    public const string LibName = "GrappleRacerNative";
}
