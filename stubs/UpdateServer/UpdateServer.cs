// Stand-in for the update server: on 127.0.0.1 only, it serves an update manifest, signed with the
// key pair in ServerKey.xml (the add-in carries the public half), at any path ending in .xml, and
// the file the manifest offers at /download/<its name>.
//   UpdateServer.exe <port> <version offered> <file offered>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

public class UpdateServer
{
	readonly HttpListener listener = new HttpListener();
	readonly string prefix;
	readonly string version;
	readonly string file;
	readonly string key;

	public UpdateServer(int port, string version, string file, string keyXml)
	{
		prefix = "http://127.0.0.1:" + port + "/";
		this.version = version;
		this.file = file;
		key = keyXml;
		listener.Prefixes.Add(prefix);
	}

	public string ManifestUrl
	{
		get { return prefix + "download/Version.xml"; }
	}

	public string FileUrl
	{
		get { return prefix + "download/" + Path.GetFileName(file); }
	}

	public void Start()
	{
		listener.Start();
		Thread thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		listener.Close();
	}

	/// <summary>The manifest of the offered version and file, signed with an enveloped signature.</summary>
	public XmlDocument Manifest()
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("VersionConfig");
		doc.AppendChild(root);
		Add(root, "AvailableVersion", version);
		Add(root, "NewVersionURL", FileUrl);
		Add(root, "NewVersionComment", "");
		Add(root, "MD5", MD5Of(file));
		RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		rsa.FromXmlString(key);
		SignedXml signed = new SignedXml(doc);
		signed.SigningKey = rsa;
		signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
		Reference reference = new Reference("");
		reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
		signed.AddReference(reference);
		signed.ComputeSignature();
		root.AppendChild(doc.ImportNode(signed.GetXml(), true));
		return doc;
	}

	static void Add(XmlElement root, string name, string value)
	{
		root.AppendChild(root.OwnerDocument.CreateElement(name)).InnerText = value;
	}

	static string MD5Of(string path)
	{
		using (MD5 md5 = MD5.Create())
		using (FileStream stream = File.OpenRead(path))
			return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				string path = context.Request.Url.AbsolutePath;
				byte[] body;
				if (path.EndsWith(".xml"))
				{
					body = Encoding.UTF8.GetBytes(Manifest().OuterXml);
					context.Response.ContentType = "text/xml";
				}
				else if (path == "/download/" + Path.GetFileName(file))
					body = File.ReadAllBytes(file);
				else
				{
					context.Response.StatusCode = 404;
					body = new byte[0];
				}
				Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, path, context.Response.StatusCode);
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
			finally
			{
				context.Response.Close();
			}
		}
	}

	static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.Error.WriteLine("usage: UpdateServer <port> <version offered> <file offered>");
			return 2;
		}
		string keyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.xml");
		UpdateServer server = new UpdateServer(int.Parse(args[0]), args[1], Path.GetFullPath(args[2]), File.ReadAllText(keyFile));
		server.Start();
		Console.WriteLine("Serving the manifest at {0} (Ctrl-C ends)", server.ManifestUrl);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
