// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// the application, templates, communication channels, sorters and workflow packages.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALRIBEX.LANVARO
{
    /// <summary>
    /// Application
    /// The running application and its loaded assemblies
    /// </summary>
    public class Application
    {
        public static Application Current { get; } = new Application();

        /// <summary>
        /// Get embedded resource text
        /// Text of the embedded resource of a loaded assembly whose name is, or ends with, the path (folders joined by dots)
        /// </summary>
        public virtual string GetEmbeddedResourceText(string path)
        {
            var name = path.Replace('/', '.').Replace('\\', '.');
            var found = (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                         where !assembly.IsDynamic
                         from resource in assembly.GetManifestResourceNames()
                         where resource == name || resource.EndsWith("." + name)
                         select assembly.GetManifestResourceStream(resource)).FirstOrDefault();

            if (found == null)
            {
                return null;
            }

            using (var reader = new StreamReader(found))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace CALRIBEX.LANVARO.Template
{
    /// <summary>
    /// Template tag
    /// A tag the parser can be given; the back end gives none
    /// </summary>
    public class TemplateTag
    {
    }

    /// <summary>
    /// Template parser
    /// </summary>
    public static class TemplateParser
    {
        /// <summary>
        /// Parse
        /// Fills each placeholder such as {Name} or {Channel.ID} from the instance's properties; unknown ones stay
        /// </summary>
        public static string Parse(string text, object instance, TemplateTag[] tags)
        {
            return Regex.Replace(text, @"\{([\w.]+)\}", match =>
            {
                var value = instance;

                foreach (var name in match.Groups[1].Value.Split('.'))
                {
                    var property = value?.GetType().GetProperty(name);

                    if (value != null && property == null)
                    {
                        return match.Value;
                    }

                    value = property?.GetValue(value);
                }

                return value?.ToString() ?? string.Empty;
            });
        }
    }
}

namespace CALRIBEX.LANVARO.Model.Communication
{
    /// <summary>
    /// Communication channel
    /// A way to reach a member
    /// </summary>
    public interface ICommunicationChannel
    {
        System.Globalization.CultureInfo GetCulture();
    }
}

namespace CALRIBEX.LANVARO.Sorter
{
    /// <summary>
    /// Model sorter
    /// Orders the items of a module
    /// </summary>
    public abstract class ModelSorter
    {
        protected abstract void Sort();
    }
}

namespace CALRIBEX.LANVARO.Workflow
{
    /// <summary>
    /// Package
    /// A unit of work that the scheduler applies
    /// </summary>
    public interface IPackage
    {
        void Apply();
    }
}
