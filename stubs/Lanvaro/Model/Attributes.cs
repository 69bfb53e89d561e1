// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// the attributes the model puts on its members, holding what they are given.
namespace CALRIBEX.LANVARO.Model.Attribute
{
    public enum Availability
    {
        Visible,
        Hidden
    }

    public enum ConditionalAvailabilityMode
    {
        Equal
    }

    /// <summary>
    /// Persisted entity
    /// The class is stored, in the table Name
    /// </summary>
    public class PersistedEntityAttribute : System.Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Persisted state
    /// The member is stored
    /// </summary>
    public class PersistedStateAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Required
    /// The member may not be empty when the entity is saved
    /// </summary>
    public class RequiredAttribute : System.Attribute
    {
    }

    public class InsertPathAttribute : System.Attribute
    {
    }

    public class SearchableAttribute : System.Attribute
    {
    }

    public class DefaultOutputAttribute : System.Attribute
    {
    }

    public class AvailabilityAttribute : System.Attribute
    {
        public AvailabilityAttribute(Availability availability)
        {
            this.Availability = availability;
        }

        public Availability Availability { get; }
    }

    public class ConditionalAvailabilityAttribute : System.Attribute
    {
        public ConditionalAvailabilityAttribute(string member, ConditionalAvailabilityMode mode, object value)
        {
            this.Member = member;
            this.Mode = mode;
            this.Value = value;
        }

        public string Member { get; }

        public ConditionalAvailabilityMode Mode { get; }

        public object Value { get; }
    }

    public class PropertyContextAttribute : System.Attribute
    {
        public PropertyContextAttribute(string context)
        {
            this.Context = context;
        }

        public string Context { get; }
    }

    public class ModuleItemAttribute : System.Attribute
    {
        public ModuleItemAttribute(params string[] path)
        {
            this.Path = path;
        }

        public string[] Path { get; }
    }

    public class ModelMethodAttribute : System.Attribute
    {
        public string GroupName { get; set; }
    }
}
