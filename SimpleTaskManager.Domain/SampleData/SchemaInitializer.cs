using System.Data.Entity;
using System.IO;
using System.Linq;
using SimpleTaskManager.Domain.Concrete;

namespace SimpleTaskManager.Domain.SampleData
{
	/// <summary>
	/// On an empty database, creates the tables from Schema.sql and seeds them through Initializer.
	/// Web.config and the tests' App.config name it as EFDbContext's initializer.
	/// </summary>
	public class SchemaInitializer : IDatabaseInitializer<EFDbContext>
	{
		public void InitializeDatabase(EFDbContext context)
		{
			if (context.Database.SqlQuery<long>("SELECT count(*) FROM sqlite_master WHERE name = 'Users'").Single() > 0)
				return;

			using (var schema = new StreamReader(typeof(SchemaInitializer).Assembly.GetManifestResourceStream("Schema.sql")))
				context.Database.ExecuteSqlCommand(schema.ReadToEnd());

			Initializer.InitializeData(context);
		}
	}
}
