/*
 * Entity Framework object context for the portal's SQLite database. Its static members always act
 * on the instance in Store.Context. A request calls Begin before it uses any entity set or Save,
 * and calls End afterwards. Each entity set property creates a new ObjectSet on the current
 * context every time it is read. The static constructor runs once, before first use, and registers
 * the SQL functions the generated queries call.
 */
using System;
using System.Data.Objects;
using System.Data.SQLite;
using Endev.Data.DataContexts;
using Flow.WebPortal.Entities;

namespace Flow.WebPortal.Core
{
	/// <summary>
	/// The site's object context. One instance is opened per request through Store; the static
	/// members reach the instance of the current request.
	/// </summary>
	public class Database : ObjectContext
	{
		/// <summary>
		/// Every static member goes through this store, so it must be assigned before Begin or any
		/// other static call.
		/// </summary>
		public static IContextStore<Database> Store { get; set; }

		static Database()
		{
			// Mono's System.Data.Entity lacks its embedded schema resources; Entity Framework 6
			// carries the same ones under the same names.
			AppDomain.CurrentDomain.ResourceResolve += (s, e) => e.Name.StartsWith("System.Data.Resources.") ? typeof(System.Data.Entity.DbContext).Assembly : null;
			SQLiteFunction.RegisterFunction(typeof(CharIndex2));
			SQLiteFunction.RegisterFunction(typeof(CharIndex3));
			SQLiteFunction.RegisterFunction(typeof(Reverse));
		}

		/// <summary>
		/// The connection string comes from the configuration entry named Database, and Database is
		/// also the default container name.
		/// </summary>
		public Database()
			: base("name=Database", "Database")
		{
			// Lazy loading with proxies lets the virtual navigation properties of the entities
			// load on first access, which the entity methods that walk collections, such as
			// Tour.Delete, depend on.
			ContextOptions.LazyLoadingEnabled = true;
			ContextOptions.ProxyCreationEnabled = true;
		}

		public static void Begin()
		{
			Store.Context = new Database();
		}

		public static void End()
		{
			// The context is disposed before Context is cleared, and any change not saved by then
			// is dropped.
			Store.Context.Dispose();
			Store.Context = null;
		}

		public static void Save()
		{
			// Writes every pending change made through the current context in one SaveChanges
			// call.
			Store.Context.SaveChanges();
		}

		private static ObjectSet<T> Set<T>() where T : class
		{
			return Store.Context.CreateObjectSet<T>();
		}

		public static ObjectSet<CmsSnippet> CmsSnippets { get { return Set<CmsSnippet>(); } }
		public static ObjectSet<CmsPage> CmsPages { get { return Set<CmsPage>(); } }
		public static ObjectSet<CmsSection> CmsSections { get { return Set<CmsSection>(); } }
		public static ObjectSet<Duration> Durations { get { return Set<Duration>(); } }
		public static ObjectSet<Location> Locations { get { return Set<Location>(); } }
		public static ObjectSet<Category> Categories { get { return Set<Category>(); } }
		public static ObjectSet<TourGroup> TourGroups { get { return Set<TourGroup>(); } }
		public static ObjectSet<Tour> Tours { get { return Set<Tour>(); } }
		public static ObjectSet<MapPoint> MapPoints { get { return Set<MapPoint>(); } }
		public static ObjectSet<Subscription> Subscriptions { get { return Set<Subscription>(); } }
		public static ObjectSet<Basket> Baskets { get { return Set<Basket>(); } }
		public static ObjectSet<BasketItem> BasketItems { get { return Set<BasketItem>(); } }
		public static ObjectSet<UserLogin> UserLogins { get { return Set<UserLogin>(); } }
		public static ObjectSet<FileUpload> FileUploads { get { return Set<FileUpload>(); } }

		// The SQL generator emits CHARINDEX (1-based, 0 when not found) and REVERSE, which SQLite
		// does not have.
		[SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
		private class CharIndex2 : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				return CharIndex(args, 1);
			}
		}

		[SQLiteFunction(Name = "CHARINDEX", Arguments = 3, FuncType = FunctionType.Scalar)]
		private class CharIndex3 : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				// A NULL start position yields NULL, and so does a NULL in either string.
				return args[2] is DBNull ? null : CharIndex(args, Convert.ToInt32(args[2]));
			}
		}

		/// <summary>
		/// Used by both arities. args[0] is the text searched for and args[1] is the text searched
		/// in.
		/// </summary>
		private static object CharIndex(object[] args, int start)
		{
			if (args[0] is DBNull || args[1] is DBNull)
				return null;
			var target = (string)args[1];
			// A start below 1 counts as 1, and a start past the end plus one gives 0. For example,
			// CHARINDEX('b','abcb',3) searches from index 2, finds index 3 and returns 4; a miss
			// gives -1 + 1 = 0.
			start = Math.Max(start, 1);
			return start > target.Length + 1 ? 0 : target.IndexOf((string)args[0], start - 1, StringComparison.Ordinal) + 1;
		}

		[SQLiteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class Reverse : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				// A NULL input gives a NULL result.
				if (args[0] is DBNull)
					return null;
				var chars = ((string)args[0]).ToCharArray();
				Array.Reverse(chars);
				return new string(chars);
			}
		}
	}
}
