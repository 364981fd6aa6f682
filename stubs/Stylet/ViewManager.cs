// Stand-in for Stylet's IViewManager/ViewManager: finds the view of a view model by name
// (XViewModel -> XView in the model's assembly), creates it and binds the model as its DataContext.
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Stylet
{
    public interface IViewManager
    {
        UIElement CreateAndBindViewForModelIfNecessary(object model);
    }

    public class ViewManager : IViewManager
    {
        private readonly Func<Type, object> mViewFactory;
        private readonly ConditionalWeakTable<object, UIElement> mViews = new ConditionalWeakTable<object, UIElement>();

        public ViewManager(Func<Type, object> viewFactory)
        {
            mViewFactory = viewFactory;
        }

        public UIElement CreateAndBindViewForModelIfNecessary(object model)
        {
            if (mViews.TryGetValue(model, out var existing))
            {
                return existing;
            }

            var modelType = model.GetType();
            var viewName = modelType.FullName.Replace("ViewModels", "Views");
            if (viewName.EndsWith("ViewModel"))
            {
                viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            }

            var viewType = modelType.Assembly.GetType(viewName)
                ?? throw new InvalidOperationException($"Unable to find a view for {modelType.FullName} (looked for {viewName})");
            var view = mViewFactory(viewType) as UIElement
                ?? throw new InvalidOperationException($"{viewName} is not a UIElement");
            if (view is FrameworkElement element)
            {
                element.DataContext = model;
            }

            mViews.Add(model, view);
            return view;
        }
    }
}
