// Stand-in for MvvmCross (not served here): base of hints passed to ChangePresentation.
namespace MvvmCross.ViewModels
{
    public abstract class MvxPresentationHint
    {
        protected MvxPresentationHint()
        {
        }

        protected MvxPresentationHint(MvxBundle body)
        {
            Body = body;
        }

        public MvxBundle Body { get; }
    }
}
