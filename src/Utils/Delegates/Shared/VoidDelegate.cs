/*
 * Delegate type for callbacks that take no arguments and return nothing.
 */
namespace Utils.Delegates.Shared
{
    public delegate void VoidDelegate();
}
