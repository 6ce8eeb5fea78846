// Stand-in for the host's ServiceSP web service, which can't be had here (see the README).
// A small SOAP 1.1 server (document/literal, http://tempuri.org/) that answers the calls the
// library's ServiceSP proxy makes, saves the XML files that Upload posts, and serves the host's
// XML folder; PostgreSQL does the database work.
// Usage: ServiceSP PORT XML_FOLDER UPLOAD_FOLDER CONNECTION_STRING
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;

const string Tempuri = "http://tempuri.org/";
XNamespace soapNs = "http://schemas.xmlsoap.org/soap/envelope/";

int port = int.Parse(args[0]);
string xmlDir = Path.GetFullPath(args[1]);
string uploadDir = Path.GetFullPath(args[2]);
string connString = args[3];
Directory.CreateDirectory(xmlDir);
Directory.CreateDirectory(uploadDir);

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("ServiceSP stand-in on http://127.0.0.1:" + port + "/, XML folder " + xmlDir);
while (true)
{
    HttpListenerContext context = listener.GetContext();
    _ = Task.Run(() => Handle(context));
}

void Handle(HttpListenerContext context)
{
    try
    {
        if (context.Request.HttpMethod == "GET")
            ServeXmlFile(context);
        else if ((context.Request.ContentType ?? "").StartsWith("multipart/form-data"))
            SaveUpload(context);
        else
            AnswerSoap(context);
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex);
        context.Response.StatusCode = 500;
    }
    finally
    {
        context.Response.Close();
    }
}

// GET of the XML folder, or of the byte range it asks for; the host writes FORUM.XML where the
// client asks for FORUM.xml.
void ServeXmlFile(HttpListenerContext context)
{
    string name = Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
    string path = Path.Combine(xmlDir, name);
    if (!File.Exists(path))
        path = Directory.GetFiles(xmlDir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
    if (path == null)
    {
        context.Response.StatusCode = 404;
        return;
    }
    byte[] body = File.ReadAllBytes(path);
    Match range = Regex.Match(context.Request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d+)$");
    if (range.Success)
    {
        int from = int.Parse(range.Groups[1].Value), to = Math.Min(int.Parse(range.Groups[2].Value), body.Length - 1);
        context.Response.StatusCode = 206;
        context.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + body.Length);
        body = body[from..(to + 1)];
    }
    context.Response.ContentType = "text/xml";
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body);
}

// The upload address: one file in a multipart/form-data POST, saved by its file name.
void SaveUpload(HttpListenerContext context)
{
    string boundary = "--" + context.Request.ContentType.Split("boundary=")[1].Trim('"');
    var body = new MemoryStream();
    context.Request.InputStream.CopyTo(body);
    byte[] bytes = body.ToArray();
    string text = Encoding.Latin1.GetString(bytes);
    int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
    int dataEnd = text.IndexOf("\r\n" + boundary, headerEnd, StringComparison.Ordinal);
    string fileName = Regex.Match(text.Substring(0, headerEnd), "filename=\"([^\"]*)\"").Groups[1].Value;
    fileName = fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
    File.WriteAllBytes(Path.Combine(uploadDir, fileName), bytes[headerEnd..dataEnd]);
}

void AnswerSoap(HttpListenerContext context)
{
    XElement call = XDocument.Load(context.Request.InputStream).Root.Element(soapNs + "Body").Elements().First();
    XElement Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
    string Text(string name) => Arg(name)?.Value ?? "";

    string operation = call.Name.LocalName;
    bool returnsDataSet = operation == "GetSysDBDataInDataset" || operation == "GetDataInDataset";
    DataSet dsRecord = new DataSet();
    string errmsg = "";
    bool result = true;
    try
    {
        switch (operation)
        {
            case "GetSysDBDataInDataset":
                dsRecord = Query(Text("SQLStatement"), Text("TableName"), new List<(string, object)>());
                break;
            case "GetDataInDataset":
                dsRecord = Query(Text("SQLStatement"), "NewDataSet", Arg("Parameters").Elements().Select(ReadParameter).ToList());
                break;
            case "GetSysDBDataInXML":
                Query(Text("SQLStatement"), Text("TableName"), new List<(string, object)>())
                    .WriteXml(Path.Combine(xmlDir, Path.GetFileName(Text("FileName"))), XmlWriteMode.WriteSchema);
                break;
            case "SaveSysDBDatafromXMLFilter":
                SaveXml(Path.Combine(uploadDir, Path.GetFileName(Text("FileName"))), Text("filter"), Text("sync") == "true");
                break;
            case "UpdateDownloadStatus":
                UpdateDownloadStatus(ReadTable(Arg("DOWNLOADED")));
                break;
            case "UpdateDB":
                Execute(Text("SQLStatement"));
                break;
            default:
                throw new NotSupportedException("ServiceSP has no call " + operation);
        }
    }
    catch (Exception ex)
    {
        errmsg = ex.Message;
        result = false;
    }

    var body = new MemoryStream();
    using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
    {
        w.WriteStartElement("soap", "Envelope", soapNs.NamespaceName);
        w.WriteStartElement("soap", "Body", soapNs.NamespaceName);
        w.WriteStartElement(operation + "Response", Tempuri);
        w.WriteElementString(operation + "Result", Tempuri, result ? "true" : "false");
        if (returnsDataSet)
        {
            w.WriteStartElement("dsRecord", Tempuri);
            dsRecord.WriteXmlSchema(w);
            dsRecord.WriteXml(w, XmlWriteMode.DiffGram);
            w.WriteEndElement();
        }
        w.WriteElementString("errmsg", Tempuri, errmsg);
    }
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body.ToArray());
}

// Runs each statement of the command; each result table is named after the table its SELECT
// reads FROM, in upper case, and so are its columns.
DataSet Query(string sql, string dataSetName, List<(string Name, object Value)> parameters)
{
    var ds = new DataSet(dataSetName);
    using NpgsqlConnection conn = Open();
    foreach (string statement in sql.Split(';').Where(s => s.Trim() != ""))
    {
        using var cmd = new NpgsqlCommand(statement, conn);
        foreach (var (name, value) in parameters)
            cmd.Parameters.Add(Parameter(name, value));
        Match from = Regex.Match(statement, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
        var table = new DataTable(from.Success ? from.Groups[1].Value.ToUpperInvariant() : "Table" + ds.Tables.Count);
        new NpgsqlDataAdapter(cmd).Fill(table);
        if (table.Columns.Count == 0)
            continue;
        foreach (DataColumn column in table.Columns)
            column.ColumnName = column.ColumnName.ToUpperInvariant();
        ds.Tables.Add(table);
    }
    return ds;
}

// Saves each row of each table of the uploaded file into the table of the same name, replacing
// the row with the same key; with sync, the rows that match the filter are removed first.
void SaveXml(string path, string filter, bool sync)
{
    var ds = new DataSet();
    ds.ReadXml(path);
    using NpgsqlConnection conn = Open();
    using NpgsqlTransaction tx = conn.BeginTransaction();
    foreach (DataTable table in ds.Tables)
    {
        string name = Quote(table.TableName);
        if (sync)
            Run(conn, "DELETE FROM " + name + (filter.Trim() == "" ? "" : " WHERE " + filter));

        var keys = new List<string>();
        using (var cmd = new NpgsqlCommand("SELECT a.attname FROM pg_index i JOIN pg_attribute a ON a.attrelid = i.indrelid AND a.attnum = ANY(i.indkey) WHERE i.indisprimary AND i.indrelid = to_regclass(@table)", conn))
        {
            cmd.Parameters.AddWithValue("table", name);
            using NpgsqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
                keys.Add(reader.GetString(0));
        }

        var columns = table.Columns.Cast<DataColumn>().ToList();
        foreach (DataRow row in table.Rows)
        {
            if (keys.Count > 0)
                Run(conn, "DELETE FROM " + name + " WHERE " + string.Join(" AND ", keys.Select((k, i) => Quote(k) + " = @k" + i)),
                    keys.Select((k, i) => Parameter("k" + i, row[k])).ToArray());
            Run(conn, "INSERT INTO " + name + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")",
                columns.Select((c, i) => Parameter("p" + i, row[c])).ToArray());
        }
    }
    tx.Commit();
}

// Records each row (DOC_NO, REGISTER_USER, TABLE) as downloaded.
void UpdateDownloadStatus(DataTable downloaded)
{
    using NpgsqlConnection conn = Open();
    using NpgsqlTransaction tx = conn.BeginTransaction();
    foreach (DataRow row in downloaded.Rows)
        Run(conn, "INSERT INTO download_status (doc_no, register_user, doc_table) VALUES (@doc_no, @register_user, @doc_table) ON CONFLICT DO NOTHING",
            Parameter("doc_no", row["DOC_NO"]), Parameter("register_user", row["REGISTER_USER"]), Parameter("doc_table", row["TABLE"]));
    tx.Commit();
}

void Execute(string sql)
{
    using NpgsqlConnection conn = Open();
    Run(conn, sql);
}

void Run(NpgsqlConnection conn, string sql, params NpgsqlParameter[] parameters)
{
    using var cmd = new NpgsqlCommand(sql, conn);
    cmd.Parameters.AddRange(parameters);
    cmd.ExecuteNonQuery();
}

NpgsqlConnection Open()
{
    var conn = new NpgsqlConnection(connString);
    conn.Open();
    return conn;
}

// A value goes as text of unknown type, so that PostgreSQL reads it as its column's type.
NpgsqlParameter Parameter(string name, object value)
{
    object text = value switch
    {
        null or DBNull => DBNull.Value,
        DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };
    return new NpgsqlParameter(name.TrimStart('@'), NpgsqlDbType.Unknown) { Value = text };
}

// An SqlParameter as the proxy serializes it: ParameterName and an xsi-typed Value.
(string, object) ReadParameter(XElement parameter)
{
    XElement value = parameter.Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
    string name = parameter.Elements().First(e => e.Name.LocalName == "ParameterName").Value;
    return (name, value == null || value.Attributes().Any(a => a.Name.LocalName == "nil" && a.Value == "true") ? DBNull.Value : value.Value);
}

// A DataTable as the proxy serializes it: its schema, then a diffgram.
DataTable ReadTable(XElement element)
{
    var ds = new DataSet();
    ds.ReadXmlSchema(element.Elements().First(e => e.Name.LocalName == "schema").CreateReader());
    ds.ReadXml(element.Elements().First(e => e.Name.LocalName == "diffgram").CreateReader(), XmlReadMode.DiffGram);
    return ds.Tables[0];
}

static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
