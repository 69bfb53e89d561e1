// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// an access profile written in code, the rules it sets per type and the answers it gives.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Security.AccessPolicy
{
    /// <summary>
    /// Coded access profile
    /// Nothing is allowed but what Configure sets; a type that is set may be read but for its denied members
    /// </summary>
    public abstract class CodedAccessProfile
    {
        private readonly Dictionary<Type, AccessRule> rules = new Dictionary<Type, AccessRule>();

        protected CodedAccessProfile()
        {
            this.Configure();
        }

        protected abstract void Configure();

        protected AccessRule<T> Set<T>()
        {
            var rule = new AccessRule<T>();
            this.rules[typeof(T)] = rule;
            return rule;
        }

        public virtual bool CanCreate(Type type)
        {
            return this.rules.TryGetValue(type, out var rule) && rule.Create;
        }

        public virtual bool CanUpdate(Type type, string member)
        {
            return this.rules.TryGetValue(type, out var rule) && rule.Update && !rule.DeniedUpdates.Contains(member);
        }

        public virtual bool CanRead(Type type, string member)
        {
            return this.rules.TryGetValue(type, out var rule) && !rule.DeniedReads.Contains(member);
        }
    }

    /// <summary>
    /// Access rule
    /// What a profile allows on one type
    /// </summary>
    public class AccessRule
    {
        internal bool Create { get; set; }

        internal bool Update { get; set; }

        internal HashSet<string> DeniedUpdates { get; } = new HashSet<string>();

        internal HashSet<string> DeniedReads { get; } = new HashSet<string>();
    }

    public class AccessRule<T> : AccessRule
    {
        public AccessRule<T> AllowAllCreate()
        {
            this.Create = true;
            return this;
        }

        public AccessRule<T> AllowAllUpdate()
        {
            this.Update = true;
            return this;
        }

        public AccessRule<T> DenyUpdate<TValue>(Expression<Func<T, TValue>> member)
        {
            this.DeniedUpdates.Add(((MemberExpression)member.Body).Member.Name);
            return this;
        }

        public AccessRule<T> DenyRead<TValue>(Expression<Func<T, TValue>> member)
        {
            this.DeniedReads.Add(((MemberExpression)member.Body).Member.Name);
            return this;
        }
    }
}
