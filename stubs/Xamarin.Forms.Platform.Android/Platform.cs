// Stand-in for Xamarin.Forms' Android platform (the host's part): the renderer interface, the
// ExportRenderer attribute, Forms.Init, which registers the renderers that the loaded assemblies
// name, and Platform, which makes an element's renderer and keeps it.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>The element's type, then its renderer's type.</summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>Registers the renderers that the loaded assemblies' ExportRenderer attributes name.</summary>
        public static void Init(global::Android.Content.Context activity)
        {
            var renderers = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()).ToArray();
            Registrar.RegisterRenderers(renderers);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The registered renderer of the element's type, given the element and kept as its renderer.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, global::Android.Content.Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? throw new InvalidOperationException("No renderer is registered for " + element.GetType());
            s_renderers.AddOrUpdate(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return s_renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }
    }
}
