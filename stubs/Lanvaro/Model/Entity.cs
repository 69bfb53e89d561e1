// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// the entity base, its status and the status container.
namespace CALRIBEX.LANVARO.Model
{
    /// <summary>
    /// Entity
    /// Base of every persisted entity, keyed by ID
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// ID
        /// </summary>
        public virtual int ID { get; set; }
    }

    /// <summary>
    /// Status container
    /// An entity that can tell its status
    /// </summary>
    public interface IStatusContainer
    {
        EntityStatus GetStatus();
    }

    /// <summary>
    /// Entity status
    /// Severity and text of an entity's status
    /// </summary>
    public class EntityStatus
    {
        public enum StatusSeverity
        {
            Enabled,
            Disabled
        }

        public EntityStatus(StatusSeverity severity, string text)
        {
            this.Severity = severity;
            this.Text = text;
        }

        public StatusSeverity Severity { get; }

        public string Text { get; }
    }
}
