// A caller's use of Alnolin.DMS.Core on the SQL Server stand-in: store a document with content,
// two keywords and an extranet menu entry, load it back, find it, and delete it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alnolin.DMS.Core;
using BJ.DB;
using SqlServerStandIn;

// Every connection the library opens comes from this factory, so it is set before anything else
// runs.
Documents.GetConnectionS = () => new StandInConnection();
// The schema script runs only when the document table is missing, so a second run keeps the stored
// data.
using (var conn = Documents.GetConnectionS())
	if (conn.Retrieve<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_NAME)='dms_dokument'") == 0)
		conn.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));

// The timestamp gives each run its own content, so the lookup by content further down finds this
// document and no earlier one.
var content = Encoding.UTF8.GetBytes($"Rechnung vom {DateTime.Now:O}");
var doc = new Document(new SchlagworteLoader(), new ExtranetMenusLoader())
{
	Documentname = "Rechnung 4711",
	Comment = "Beispiel",
	MimeType = "text/plain",
	Username = "beispiel",
	Content = content,
};
foreach (var text in new[] { "Rechnung", "Steuer" })
{
	var keyword = (Schlagwort)new SchlagworteLoader().CreateDetail();
	keyword.Text = text;
	doc.AddDetailRef(keyword);
}
doc.AddDetailRef(new ExtranetMenu(1, 2));
doc.Save();
Console.WriteLine($"Stored document {doc.DocumentID}");

// Keywords and menu entries are loaded only for the loaders passed here.
var loaded = new Document(doc.DocumentID, new SchlagworteLoader(), new ExtranetMenusLoader());
Console.WriteLine($"Loaded: {loaded.Documentname}, {loaded.Comment}, {loaded.MimeType}, {loaded.Username}, {loaded.Size} bytes, updated {loaded.Updatedatum}");
Console.WriteLine($"Keywords: {string.Join(", ", loaded.GetDetailList(typeof(SchlagworteLoader)).Cast<Schlagwort>().Select(s => s.Text))}");
foreach (ExtranetMenu menu in loaded.GetDetailList(typeof(ExtranetMenusLoader)))
	Console.WriteLine($"Extranet menu: extranet {menu.Extranet}, menu {menu.Menu}, relation {menu.ID}");

// A '*' matches any run of characters.
using (var conn = Documents.GetConnectionS())
	foreach (var found in SchlagworteLoader.Find("Rech*", conn))
		Console.WriteLine($"Found keyword '{found.Text}' (keyword {found.Pointer}, relation {found.ID})");
Console.WriteLine($"Found by content: document {Document.Retrieve(content)}");

loaded.Delete();
Console.WriteLine($"Deleted; found by content now: {Document.Retrieve(content)}");
