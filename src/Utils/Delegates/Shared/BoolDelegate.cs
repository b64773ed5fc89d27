/*
 * Delegate type for callbacks that take one bool and return nothing.
 */
namespace Utils.Delegates.Shared
{
    public delegate void BoolDelegate(bool value);
}
