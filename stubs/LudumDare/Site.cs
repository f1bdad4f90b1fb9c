// Stand-in for the Ludum Dare compo site, which can't be had here. Run as `Site PORT FILE` and reached as the
// overlay's http_proxy: for the uid= a request asks for, it answers the preview page with the title that FILE's
// `uid<TAB>title` lines give, in the form MainUI parses, or a page without it for a uid it doesn't know.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

public static class Site {
	public static void Main(string[] args) {
		TcpListener server = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		server.Start();
		Serve(server, args[1]);
	}
	public static void Serve(TcpListener server, string file) {
		Dictionary<string, string> titles = File.ReadLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]);
		while(true) {
			using(TcpClient client = server.AcceptTcpClient()) {
				StreamReader request = new StreamReader(client.GetStream());
				string uid = Regex.Match(request.ReadLine() ?? "", @"[?&]uid=(\w+)").Groups[1].Value;
				while(!string.IsNullOrEmpty(request.ReadLine())) { }
				string title;
				byte[] page = Encoding.UTF8.GetBytes(titles.TryGetValue(uid, out title)
					? "<script>Elm.innerHTML = \"" + title + " - \" + Elm.innerHTML;</script>"
					: "<p>No entry with that uid.</p>");
				client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n"));
				client.GetStream().Write(page);
			}
		}
	}
}
