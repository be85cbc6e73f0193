// Stand-in for MvvmCross (not served here): the one core type the iOS linker list names that the core stand-in lacks.
namespace MvvmCross.IoC
{
    public class MvxPropertyInjector
    {
    }
}
