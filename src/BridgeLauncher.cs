/*
 * Checks that the single command-line argument is an import link, reads the interpreter path from
 * a text file beside the executable, and starts the neighbouring script with the link without
 * waiting. Any exception logs its type name, shows an error dialog and returns 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal static class BridgeLauncher
{
    private static string Quote(string value)
    {
        // Quotes, line breaks and a trailing backslash are refused because each could split the
        // wrapped value or escape its closing quote.
        if (value.IndexOf('"') >= 0 || value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0 || value.EndsWith("\\"))
        {
            throw new ArgumentException("Invalid handoff argument.");
        }
        return "\"" + value + "\"";
    }

    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            // Both prefix forms, with and without a slash before "?", are accepted.
            if (args.Length != 1 || args[0].Length > 16384 || (!args[0].StartsWith("bravedor-blender://import?", StringComparison.Ordinal) && !args[0].StartsWith("bravedor-blender://import/?", StringComparison.Ordinal)))
            {
                throw new ArgumentException("Expected a RENLELIX Studio handoff link.");
            }
            string root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string python = File.ReadAllText(Path.Combine(root, "python-path.txt")).Trim();
            string script = Path.Combine(root, "launcher.py");
            if (!File.Exists(python) || !File.Exists(script))
            {
                throw new FileNotFoundException();
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = python;
            // "-I" runs the interpreter in isolated mode, ignoring environment variables and the
            // user site directory.
            startInfo.Arguments = "-I " + Quote(script) + " " + Quote(args[0]);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = root;
            // The process is disposed at once without waiting, so 0 only means it started.
            using (Process process = Process.Start(startInfo))
            {
            }
            return 0;
        }
        catch (Exception exc)
        {
            try
            {
                string root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The log is overwritten each time, and a failure here is swallowed so the dialog
                // still shows.
                File.WriteAllText(Path.Combine(root, "launcher-error.txt"), exc.GetType().Name);
            }
            catch
            {
            }
            MessageBox.Show(
                "Could not start the Blender handoff. Enable browser handoff again in the RENLELIX Studio add-on.",
                "RENLELIX Studio Blender Bridge",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            return 1;
        }
    }
}
