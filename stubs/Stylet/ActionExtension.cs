// Stand-in for Stylet's {s:Action Method} markup extension: a command that calls the named method
// of the element's DataContext (its view model).
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://github.com/canton7/Stylet", "Stylet")]

namespace Stylet
{
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension()
        {
        }

        public ActionExtension(string method)
        {
            Method = method;
        }

        [ConstructorArgument("method")]
        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Inside a template the target is not the element yet: WPF calls again for each instance.
            return target?.TargetObject is FrameworkElement element ? new ActionCommand(element, Method) : this;
        }

        private sealed class ActionCommand : ICommand
        {
            private readonly FrameworkElement mElement;
            private readonly string mMethod;

            public ActionCommand(FrameworkElement element, string method)
            {
                mElement = element;
                mMethod = method;
                // Created before the element has its view model: ask WPF to re-query once it has one.
                mElement.DataContextChanged += (_, _) => CommandManager.InvalidateRequerySuggested();
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            private MethodInfo FindMethod() =>
                mElement.DataContext?.GetType().GetMethod(mMethod, BindingFlags.Public | BindingFlags.Instance);

            public bool CanExecute(object parameter) => FindMethod() != null;

            public async void Execute(object parameter)
            {
                var method = FindMethod()
                    ?? throw new MissingMethodException(mElement.DataContext?.GetType().FullName, mMethod);
                var args = method.GetParameters().Length == 1 ? new[] { parameter } : new object[0];
                if (method.Invoke(mElement.DataContext, args) is Task task)
                {
                    await task;
                }
            }
        }
    }
}
