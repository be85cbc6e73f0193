namespace Ixvabex.Mobile.Droid.Fragments.Abstract
{
    /// <summary>
    /// Marks the fragment that shows one profile test; back on it closes the test flow without
    /// asking (TestBackStackActivity).
    /// </summary>
    public interface IProfileTestFragment
    {
    }
}
