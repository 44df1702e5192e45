/*
 * Callback signature that takes a DebugOutputArgs carrying debug output.
 */
namespace VelsaTra
{
    public delegate void DebugOutputDelegate(DebugOutputArgs args);
}
