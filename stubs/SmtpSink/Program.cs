/*
 * Stand-in for an SMTP server, which can't be had here. It delivers nothing: it listens on 127.0.0.1, speaks the
 * part of SMTP that a mail client such as System.Net.Mail.SmtpClient sends (EHLO/HELO, MAIL FROM, RCPT TO, DATA,
 * RSET, NOOP, QUIT; no AUTH, no STARTTLS) and writes each message it receives to a folder as a file.
 *
 * Usage: SmtpSink.exe [-port N] [-folder DIR]   (defaults: port 2525, folder ./smtp-sink)
 * It prints "Listening on 127.0.0.1:N, writing to DIR" and runs until it is ended.
 *
 * Each message is one file, <time>-<n>.eml, holding the envelope as two header lines (X-Envelope-From, and
 * X-Envelope-To with the recipients separated by ", ") followed by the message as sent, its dot-stuffing undone.
 * The bytes are kept as they came (read and written as Latin-1). A file appears whole: it is written under
 * another name and then renamed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSinkStandIn
{
  public sealed class SmtpSink
  {
    private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
    private static int messageCount;

    private readonly object sync = new object();
    private readonly List<TcpClient> clients = new List<TcpClient>();
    private TcpListener listener;

    public SmtpSink(int port, string folder)
    {
      Port = port;
      Folder = Path.GetFullPath(folder);
    }

    /// <summary>
    /// The port it listens on (after Start, the one it got when it was made with 0).
    /// </summary>
    public int Port { get; private set; }

    public string Folder { get; private set; }

    public void Start()
    {
      Directory.CreateDirectory(Folder);
      var newListener = new TcpListener(IPAddress.Loopback, Port);
      // The port can be taken again at once after Stop, while its old connections wait out TIME_WAIT.
      newListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      newListener.Start();
      Port = ((IPEndPoint)newListener.LocalEndpoint).Port;
      lock (sync)
        listener = newListener;
      var thread = new Thread(() => AcceptLoop(newListener)) { IsBackground = true, Name = "SmtpSink" };
      thread.Start();
    }

    /// <summary>
    /// Stops listening and closes the open connections: a connection to the port is refused until Start.
    /// </summary>
    public void Stop()
    {
      lock (sync)
      {
        if (listener != null)
          listener.Stop();
        listener = null;
        foreach (TcpClient client in clients)
          client.Close();
        clients.Clear();
      }
    }

    private void AcceptLoop(TcpListener owner)
    {
      while (true)
      {
        TcpClient client;
        try
        {
          client = owner.AcceptTcpClient();
        }
        catch (SocketException)
        {
          return;
        }
        catch (ObjectDisposedException)
        {
          return;
        }
        catch (InvalidOperationException)
        {
          return;
        }
        lock (sync)
          clients.Add(client);
        var thread = new Thread(() => Serve(client)) { IsBackground = true, Name = "SmtpSink session" };
        thread.Start();
      }
    }

    private void Serve(TcpClient client)
    {
      try
      {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
          var reader = new StreamReader(stream, Latin1);
          var writer = new StreamWriter(stream, Latin1) { NewLine = "\r\n", AutoFlush = true };
          Session(reader, writer);
        }
      }
      catch (IOException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      finally
      {
        lock (sync)
          clients.Remove(client);
      }
    }

    private void Session(StreamReader reader, StreamWriter writer)
    {
      string from = null;
      var recipients = new List<string>();
      writer.WriteLine("220 127.0.0.1 SMTP sink (stand-in) ready");
      string line;
      while ((line = reader.ReadLine()) != null)
      {
        string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
        string argument = line.Length > 4 ? line.Substring(4).Trim() : string.Empty;
        switch (verb)
        {
          case "EHLO":
            writer.WriteLine("250-127.0.0.1 Hello " + argument);
            writer.WriteLine("250 HELP");
            break;
          case "HELO":
            writer.WriteLine("250 127.0.0.1 Hello " + argument);
            break;
          case "MAIL":
            from = GetAddress(argument, "FROM:");
            recipients.Clear();
            writer.WriteLine(from != null ? "250 OK" : "501 Syntax: MAIL FROM:<address>");
            break;
          case "RCPT":
            string recipient = GetAddress(argument, "TO:");
            if (from == null)
              writer.WriteLine("503 MAIL first");
            else if (recipient == null)
              writer.WriteLine("501 Syntax: RCPT TO:<address>");
            else
            {
              recipients.Add(recipient);
              writer.WriteLine("250 OK");
            }
            break;
          case "DATA":
            if (recipients.Count == 0)
            {
              writer.WriteLine("503 RCPT first");
              break;
            }
            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
            string file = Save(from, recipients, ReadData(reader));
            if (file == null)
              return;
            writer.WriteLine("250 OK queued as " + Path.GetFileNameWithoutExtension(file));
            from = null;
            recipients.Clear();
            break;
          case "RSET":
            from = null;
            recipients.Clear();
            writer.WriteLine("250 OK");
            break;
          case "NOOP":
            writer.WriteLine("250 OK");
            break;
          case "QUIT":
            writer.WriteLine("221 127.0.0.1 closing");
            return;
          default:
            writer.WriteLine("502 Command not implemented");
            break;
        }
      }
    }

    // The address of "FROM:<a@b> SIZE=1" or "TO: <a@b>"; "" for the null sender <>; null for a bad argument.
    private static string GetAddress(string argument, string keyword)
    {
      if (!argument.StartsWith(keyword, StringComparison.OrdinalIgnoreCase))
        return null;
      string rest = argument.Substring(keyword.Length).Trim();
      int start = rest.IndexOf('<');
      int end = rest.IndexOf('>');
      if (start >= 0 && end > start)
        return rest.Substring(start + 1, end - start - 1);
      return rest.Length > 0 ? rest.Split(' ')[0] : null;
    }

    // The lines up to the lone ".", dot-stuffing undone; null when the connection ends first.
    private static string ReadData(StreamReader reader)
    {
      var data = new StringBuilder();
      string line;
      while ((line = reader.ReadLine()) != null)
      {
        if (line == ".")
          return data.ToString();
        if (line.StartsWith(".", StringComparison.Ordinal))
          line = line.Substring(1);
        data.Append(line).Append("\r\n");
      }
      return null;
    }

    private string Save(string from, List<string> recipients, string data)
    {
      if (data == null)
        return null;
      string name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-"
        + Interlocked.Increment(ref messageCount).ToString("D4", CultureInfo.InvariantCulture);
      string file = Path.Combine(Folder, name + ".eml");
      string partFile = Path.Combine(Folder, name + ".part");
      File.WriteAllText(partFile, "X-Envelope-From: <" + from + ">\r\nX-Envelope-To: <" + string.Join(">, <", recipients)
        + ">\r\n" + data, Latin1);
      File.Move(partFile, file);
      Console.WriteLine("Received " + file + " from <" + from + "> to <" + string.Join(">, <", recipients) + ">");
      return file;
    }
  }

  public static class Program
  {
    public static int Main(string[] args)
    {
      int port = 2525;
      string folder = "smtp-sink";
      for (int i = 0; i < args.Length; i++)
      {
        string arg = args[i].TrimStart('-', '/').ToLowerInvariant();
        if (arg == "port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
          i++;
        else if (arg == "folder" && i + 1 < args.Length)
          folder = args[++i];
        else
        {
          Console.Error.WriteLine("Usage: SmtpSink.exe [-port N] [-folder DIR]");
          return 4;
        }
      }

      var sink = new SmtpSink(port, folder);
      sink.Start();
      Console.WriteLine("Listening on 127.0.0.1:" + sink.Port + ", writing to " + sink.Folder);
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }
  }
}
