// Stand-in for the Telerik.Caching library: expires cache dependencies when providers carry out commands.
using System;
using System.Collections.Generic;

namespace Telerik.Caching
{
	/// <summary>
	/// Keeps the live CacheDependencyBase objects by key, and the key functions registered per item
	/// type. Each command a manager reports (ManagerBase.OnExecuted) is passed to the functions
	/// of the types its Data is an instance of (to all of them when it is of none, e.g. null); the
	/// dependencies with a resulting key that accept the command change.
	/// </summary>
	public sealed class CacheDependencyHandler
	{
		private static readonly CacheDependencyHandler current = new CacheDependencyHandler();
		private readonly Dictionary<Type, List<EventHashDelegate>> functions = new Dictionary<Type, List<EventHashDelegate>>();
		private readonly Dictionary<int, List<CacheDependencyBase>> dependencies = new Dictionary<int, List<CacheDependencyBase>>();

		private CacheDependencyHandler()
		{
		}

		public static CacheDependencyHandler Current
		{
			get { return current; }
		}

		/// <summary>Adds a key function for commands on items of itemType (the name is spelled as the callers spell it).</summary>
		public void RegisterCacheDependacy(Type itemType, EventHashDelegate function)
		{
			lock (this)
			{
				List<EventHashDelegate> list;
				if (!this.functions.TryGetValue(itemType, out list))
					this.functions.Add(itemType, list = new List<EventHashDelegate>());
				list.Add(function);
			}
		}

		internal void Add(CacheDependencyBase dependency)
		{
			lock (this)
			{
				List<CacheDependencyBase> list;
				if (!this.dependencies.TryGetValue(dependency.Key, out list))
					this.dependencies.Add(dependency.Key, list = new List<CacheDependencyBase>());
				list.Add(dependency);
			}
		}

		internal void Remove(CacheDependencyBase dependency)
		{
			lock (this)
			{
				List<CacheDependencyBase> list;
				if (this.dependencies.TryGetValue(dependency.Key, out list) && list.Remove(dependency) && list.Count == 0)
					this.dependencies.Remove(dependency.Key);
			}
		}

		internal void OnExecuted(object sender, ExecutedEventArgs args)
		{
			List<CacheDependencyBase> changed = new List<CacheDependencyBase>();
			lock (this)
			{
				List<EventHashDelegate> run = new List<EventHashDelegate>();
				foreach (KeyValuePair<Type, List<EventHashDelegate>> pair in this.functions)
				{
					if (pair.Key.IsInstanceOfType(args.Data))
						run.AddRange(pair.Value);
				}
				if (run.Count == 0)
				{
					foreach (List<EventHashDelegate> list in this.functions.Values)
						run.AddRange(list);
				}

				foreach (EventHashDelegate function in run)
				{
					List<CacheDependencyBase> list;
					if (!this.dependencies.TryGetValue(function(sender, args), out list))
						continue;
					foreach (CacheDependencyBase dependency in list)
					{
						if (dependency.Accepts(args.CommandName) && !changed.Contains(dependency))
							changed.Add(dependency);
					}
				}
			}
			// Outside the lock: a change removes cache items, which disposes their dependencies.
			foreach (CacheDependencyBase dependency in changed)
			{
				this.Remove(dependency);
				dependency.Notify();
			}
		}
	}
}
