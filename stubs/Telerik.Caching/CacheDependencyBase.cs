// Stand-in for the Telerik.Caching library: a cache dependency expired by provider commands.
using System;
using System.Web.Caching;

namespace Telerik.Caching
{
	/// <summary>
	/// A cache dependency with a key and a list of command names (null for any command). It changes
	/// when a provider carries out one of the commands and a function registered with
	/// CacheDependencyHandler maps that command to the key.
	/// </summary>
	public abstract class CacheDependencyBase : CacheDependency
	{
		private readonly int key;
		private readonly string[] commands;

		protected CacheDependencyBase(int key, string[] commands)
		{
			this.key = key;
			this.commands = commands;
			CacheDependencyHandler.Current.Add(this);
			this.FinishInit();
		}

		internal int Key
		{
			get { return this.key; }
		}

		internal bool Accepts(string command)
		{
			return this.commands == null || Array.IndexOf(this.commands, command) >= 0;
		}

		/// <summary>
		/// Reports the change and ends the dependency, as ASP.NET does on .NET (Mono's
		/// NotifyDependencyChanged does not dispose, so DependencyDispose would never run).
		/// </summary>
		internal void Notify()
		{
			this.NotifyDependencyChanged(this, EventArgs.Empty);
			this.Dispose();
		}

		protected override void DependencyDispose()
		{
			CacheDependencyHandler.Current.Remove(this);
			base.DependencyDispose();
		}
	}
}
