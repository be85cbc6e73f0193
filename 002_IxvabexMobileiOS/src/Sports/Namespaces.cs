// Namespaces the Sports files import that hold nothing any more; declared so the imports resolve.
namespace Ixvabex.Mobile.iOS.Layout { }
namespace Ixvabex.Mobile.iOS.ViewModels { }
namespace Ixvabex.Mobile.iOS.Controllers.Sports { }
namespace Ixvabex.Mobile.Core.Interfaces { }
namespace Ixvabex.Mobile.Core.IoC.Entities { }
