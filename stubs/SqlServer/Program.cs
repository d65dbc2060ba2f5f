// Stand-in for SQL Server (a small TDS server over MariaDB), used only to run this project's code here.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        string file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        if (!File.Exists(file)) file = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json");
        using var settings = JsonDocument.Parse(File.ReadAllText(file));
        int port = settings.RootElement.GetProperty("Port").GetInt32();
        string mariaDb = settings.RootElement.GetProperty("MariaDb").GetString();

        string overridePort = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT");
        if (!string.IsNullOrEmpty(overridePort)) port = int.Parse(overridePort);

        // Listens on the loopback address only, so unlike SQL Server it cannot be reached from
        // another host.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var thread = new Thread(() => new TdsSession(client, mariaDb).Run()) { IsBackground = true };
            thread.Start();
        }
    }
}
