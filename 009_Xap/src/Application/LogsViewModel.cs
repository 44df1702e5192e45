using Xap.Application.Model.Data;
using Xap.Application.MVVM.ViewModels;
using Xap.Application.MVVM.Commands;
using Xap.Application.Presentation.Providers;
using Xap.Foundation.Logger;

namespace Xap.Application
{
}
