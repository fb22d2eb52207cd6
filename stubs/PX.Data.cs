// Stand-in for Acumatica's PX.Data, the host: what the customization calls, and PXGraph.CreateInstance joining graph extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PX.Data
{
	public interface IBqlTable { }
	public interface IBqlField { }
	public abstract class PXCacheExtension<Table> where Table : IBqlTable { }

	public class PXDBDecimalAttribute : Attribute { }
	public class PXDecimalAttribute : Attribute { }
	public class PXDBBoolAttribute : Attribute { }
	public class PXButtonAttribute : Attribute
	{
		public string ImageKey;
	}

	public enum PXPersistingCheck { Nothing }
	public enum PXCacheRights { Select }
	public enum PXErrorLevel { RowError }

	public class PXDefaultAttribute : Attribute
	{
		public PXDefaultAttribute(object value) { Value = value; }
		public readonly object Value;
		public PXPersistingCheck PersistingCheck;
	}

	public class PXUIFieldAttribute : Attribute
	{
		public string DisplayName;
		public bool Enabled;
		public PXCacheRights MapEnableRights, MapViewRights;
		public static void SetEnabled<Field>(PXCache cache, object row, bool enabled) where Field : IBqlField => cache.Enabled[(row, typeof(Field).Name)] = enabled;
	}

	public class PXSetPropertyException : Exception
	{
		/// <summary>
		/// The level argument is dropped in this stub, unlike Acumatica, whose exception keeps it
		/// as its error level.
		/// </summary>
		public PXSetPropertyException(string message, PXErrorLevel level) : base(message) { }
	}

	public class PXRowEventArgs : EventArgs
	{
		public object Row;
	}
	public class PXRowSelectedEventArgs : PXRowEventArgs { }
	public class PXRowPersistingEventArgs : PXRowEventArgs { }
	public class PXFieldUpdatedEventArgs : PXRowEventArgs { }
	public class PXFieldVerifyingEventArgs : PXRowEventArgs
	{
		public object NewValue;
	}
	public delegate void PXFieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e);
	public delegate void PXFieldVerifying(PXCache sender, PXFieldVerifyingEventArgs e);

	public class AccessInfo
	{
		public string ScreenID;
	}

	public static class PXCacheEx
	{
		private static readonly ConditionalWeakTable<object, Dictionary<Type, object>> extensions = new();

		public static Extension GetExtension<Extension>(this IBqlTable row) => (Extension)GetExtension(row, typeof(Extension));

		internal static object GetExtension(object row, Type type)
		{
			Dictionary<Type, object> rowExtensions = extensions.GetOrCreateValue(row);
			if (!rowExtensions.TryGetValue(type, out object extension))
			{
				extension = rowExtensions[type] = Activator.CreateInstance(type);
				foreach (PropertyInfo property in type.GetProperties().Where(p => p.IsDefined(typeof(PXDefaultAttribute))))
				{
					property.SetValue(extension, property.GetCustomAttribute<PXDefaultAttribute>().Value);
				}
			}
			return extension;
		}
	}

	public class PXCache(PXGraph graph, Type itemType)
	{
		private readonly Dictionary<object, object> originals = new();
		public readonly List<object> Rows = new();
		public readonly Dictionary<object, Exception> Errors = new();
		public readonly Dictionary<(object, string), bool> Enabled = new();

		public object Current { get; private set; }

		/// <summary>
		/// Insert raises no defaulting or inserting events in this stub, unlike Acumatica's cache.
		/// </summary>
		public object Insert(object row)
		{
			Rows.Add(row);
			return Current = row;
		}

		public object CreateCopy(object row)
		{
			object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, null);
			originals[copy] = row;
			return copy;
		}

		public object Update(object copy)
		{
			object row = originals[copy];
			foreach (PropertyInfo property in itemType.GetProperties().Where(p => !Equals(p.GetValue(copy), p.GetValue(row))).ToList())
			{
				SetValue(row, row, property.Name, property.GetValue(copy));
			}
			return row;
		}

		public void SetValueExt<Field>(object row, object value) where Field : IBqlField
		{
			Type table = typeof(Field).DeclaringType;
			string name = typeof(Field).Name;
			SetValue(row, table.IsInstanceOfType(row) ? row : PXCacheEx.GetExtension(row, table), char.ToUpper(name[0]) + name.Substring(1), value);
		}

		private void SetValue(object row, object target, string name, object value)
		{
			PXFieldVerifyingEventArgs verifying = new() { Row = row, NewValue = value };
			Raise(name + "_FieldVerifying", verifying);
			target.GetType().GetProperty(name).SetValue(target, verifying.NewValue);
			Raise(name + "_FieldUpdated", new PXFieldUpdatedEventArgs { Row = row });
		}

		public Extension GetExtension<Extension>(object row) => ((IBqlTable)row).GetExtension<Extension>();
		/// <summary>
		/// Records the exception per row only, ignoring the field and the new value, whereas
		/// Acumatica raises ExceptionHandling and attaches the error to the field.
		/// </summary>
		public void RaiseExceptionHandling<Field>(object row, object newValue, Exception exception) where Field : IBqlField => Errors[row] = exception;
		public void RaiseRowSelected(object row) => Raise("RowSelected", new PXRowSelectedEventArgs { Row = row });
		public void RaiseRowPersisting(object row) => Raise("RowPersisting", new PXRowPersistingEventArgs { Row = row });

		private void Raise(string name, EventArgs e) => graph.Handlers.GetValueOrDefault(itemType.Name + "_" + name)?.Invoke(this, e);
	}

	public class PXSelect<Table>(PXGraph graph) where Table : class, IBqlTable
	{
		public PXCache Cache => graph.GetCache(typeof(Table));
		public Table Current => (Table)Cache.Current;
		/// <summary>
		/// Returns the rows held in the cache, whereas an Acumatica select queries the database.
		/// </summary>
		public List<Table> Select() => Cache.Rows.Cast<Table>().ToList();
		public static Table Select(PXGraph graph) => new PXSelect<Table>(graph).Select().FirstOrDefault();
		public Table Insert(Table row) => (Table)Cache.Insert(row);
		public Table Update(Table row) => (Table)Cache.Update(row);
	}

	public class PXAction
	{
		internal Action Handler;

		public void Press() => Handler();
	}
	public class PXAction<Table> : PXAction { }

	public abstract class PXGraphExtension<Graph> where Graph : PXGraph
	{
		public Graph Base { get; internal set; }

		public virtual void Initialize() { }
	}

	public class PXGraph
	{
		private readonly Dictionary<Type, PXCache> caches = new();
		private readonly List<object> extensions = new();
		internal readonly Dictionary<string, Action<PXCache, EventArgs>> Handlers = new();
		public AccessInfo Accessinfo = new();

		internal PXCache GetCache(Type type) => caches.TryGetValue(type, out PXCache cache) ? cache : caches[type] = new(this, type);

		public Extension GetExtension<Extension>() => extensions.OfType<Extension>().FirstOrDefault();

		/// <summary>
		/// RowPersisting is raised for every cached row and nothing is saved, whereas Acumatica
		/// raises it only for inserted, updated or deleted rows and writes them to the database.
		/// </summary>
		public virtual void Persist()
		{
			foreach (PXCache cache in caches.Values.ToList())
			{
				foreach (object row in cache.Rows.ToList())
				{
					cache.RaiseRowPersisting(row);
				}
			}
		}

		public static Graph CreateInstance<Graph>() where Graph : PXGraph, new()
		{
			Graph graph = new();
			foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(PXGraphExtension<Graph>))))
			{
				PXGraphExtension<Graph> extension = (PXGraphExtension<Graph>)Activator.CreateInstance(type);
				extension.Base = graph;
				graph.extensions.Add(extension);
			}
			foreach (object owner in graph.extensions.Prepend(graph))
			{
				BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				foreach (FieldInfo field in owner.GetType().GetFields(all).Where(f => typeof(PXAction).IsAssignableFrom(f.FieldType)))
				{
					MethodInfo method = owner.GetType().GetMethod(field.Name, all | BindingFlags.IgnoreCase);
					PXAction action = (PXAction)Activator.CreateInstance(field.FieldType);
					action.Handler = () => method.Invoke(owner, null);
					field.SetValue(owner, action);
				}
				foreach (MethodInfo method in owner.GetType().GetMethods(all).Where(m => m.GetParameters().FirstOrDefault()?.ParameterType == typeof(PXCache)))
				{
					Action<PXCache, EventArgs> earlier = graph.Handlers.GetValueOrDefault(method.Name) ?? ((sender, e) => { });
					Delegate baseEvent = method.GetParameters().Length < 3 ? null : Delegate.CreateDelegate(method.GetParameters()[2].ParameterType, earlier.Target, earlier.Method);
					graph.Handlers[method.Name] = baseEvent != null
						? (sender, e) => method.Invoke(owner, [sender, e, baseEvent])
						: (sender, e) => { earlier(sender, e); method.Invoke(owner, [sender, e]); };
				}
			}
			foreach (PXGraphExtension<Graph> extension in graph.extensions)
			{
				extension.Initialize();
			}
			return graph;
		}
	}
}
