using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace ElbeVel.Web.Tests
{
	/// <summary>An HTTP client for the site under test (SITE_URL) with its own cookies.</summary>
	public class Site : IDisposable
	{
		public static readonly string Url = (Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080").TrimEnd('/');
		public readonly CookieContainer Cookies = new CookieContainer();
		public readonly HttpClient Http;

		public Site(bool redirects = true)
		{
			Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = redirects }) { BaseAddress = new Uri(Url) };
		}

		public HttpResponseMessage Get(string path)
		{
			return Http.GetAsync(path).Result;
		}

		public string Text(string path)
		{
			var response = Get(path);
			var body = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, path + " gave " + (int)response.StatusCode + ": " + body);
			return body;
		}

		/// <summary>Posts a form given as name, value, name, value...</summary>
		public HttpResponseMessage Post(string path, params string[] form)
		{
			var fields = Enumerable.Range(0, form.Length / 2).Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1]));
			return Http.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
		}

		public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mM4oaGBFTEMLQkAgl1GARdiiXUAAAAASUVORK5CYII=");

		/// <summary>Posts name/value pairs as multipart; a null value sends Png as a file under that name.</summary>
		public HttpResponseMessage PostFiles(string path, params string[] form)
		{
			return PostFiles(path, Png, form);
		}

		/// <summary>As PostFiles, with file as the file sent.</summary>
		public HttpResponseMessage PostFiles(string path, byte[] file, params string[] form)
		{
			var content = new MultipartFormDataContent();
			for (int i = 0; i < form.Length; i += 2)
				if (form[i + 1] == null) content.Add(new ByteArrayContent(file), form[i], "x.png");
				else content.Add(new StringContent(form[i + 1]), form[i]);
			return Http.PostAsync(path, content).Result;
		}

		public static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>A client without redirects, signed in as the seeded admin.</summary>
		public static Site Admin()
		{
			var site = new Site(false);
			var response = site.Post("/admin/login", "Email", "admin@example.com", "Password", "admin");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			return site;
		}

		public void Dispose()
		{
			Http.Dispose();
		}
	}

	/// <summary>Parameterised SQL (@p0, @p1...) against the site's database (SITE_DB); Guids bind as blobs.</summary>
	public static class Db
	{
		static readonly string Connection = "Data Source=" + Environment.GetEnvironmentVariable("SITE_DB") + ";BinaryGUID=True;DateTimeFormat=ISO8601;Foreign Keys=True";

		static T Run<T>(string sql, object[] args, Func<SQLiteCommand, T> run)
		{
			using (var connection = new SQLiteConnection(Connection))
			using (var command = new SQLiteCommand(sql, connection))
			{
				connection.Open();
				for (int i = 0; i < args.Length; i++)
					command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
				return run(command);
			}
		}

		public static int Exec(string sql, params object[] args)
		{
			return Run(sql, args, c => c.ExecuteNonQuery());
		}

		public static object Scalar(string sql, params object[] args)
		{
			return Run(sql, args, c => c.ExecuteScalar());
		}

		/// <summary>Inserts one row from column/value pairs and returns its new ID.</summary>
		public static Guid Insert(string table, params object[] columnsAndValues)
		{
			var id = Guid.NewGuid();
			var names = new List<string> { "ID" };
			var values = new List<object> { id };
			for (int i = 0; i < columnsAndValues.Length; i += 2)
			{
				names.Add((string)columnsAndValues[i]);
				values.Add(columnsAndValues[i + 1]);
			}
			Exec(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(", ", names),
				string.Join(", ", names.Select((n, i) => "@p" + i))), values.ToArray());
			return id;
		}
	}

	public static class Data
	{
		/// <summary>Inserts a tour with its own group, duration, departure, info and map info; returns its ID.</summary>
		public static Guid Tour(string code, string name, string group = "Test group")
		{
			var info = Db.Insert("TourInfos", "Price", 100.0, "DurationText", "1 day",
				"DurationID", Db.Insert("Durations", "Name", name + " days", "SortOrder", 0),
				"DepartureLocationID", Db.Insert("Locations", "Name", name + " town"));
			return Db.Insert("Tours", "TourGroupID", Db.Insert("TourGroups", "InternalName", group), "Code", code,
				"DisplayName", name, "Summary", name + " summary", "SortOrder", 0, "TimeModified", DateTime.Now,
				"TourInfoID", info, "TourMapInfoID", Db.Insert("TourMapInfos", "RouteData", ""));
		}

		/// <summary>A short unique word for names in one test.</summary>
		public static string Tag()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}
	}

	/// <summary>Messages the SMTP stand-in wrote to SITE_MAILDIR.</summary>
	public static class Mail
	{
		public static string[] All()
		{
			var dir = Environment.GetEnvironmentVariable("SITE_MAILDIR");
			return new[] { "new", "cur" }.Select(d => Path.Combine(dir, d)).Where(Directory.Exists)
				.SelectMany(Directory.GetFiles).Select(File.ReadAllText).ToArray();
		}

		/// <summary>Waits up to ten seconds for a message containing text.</summary>
		public static string Find(string text)
		{
			for (int i = 0; i < 50; i++)
			{
				var found = All().FirstOrDefault(m => m.Contains(text));
				if (found != null)
					return found;
				Thread.Sleep(200);
			}
			throw new Xunit.Sdk.XunitException("no mail containing " + text);
		}
	}
}
