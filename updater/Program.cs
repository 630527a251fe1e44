using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows.Forms;
using System.Threading.Tasks;

public class Program
{
    static async Task Main(string[] args)
    {
        await Task.Delay(TimeSpan.FromSeconds(1));
        string destFileName = Path.GetRandomFileName();

        // Moves the running executable to a random name in the working directory so the archive
        // can overwrite its path; the launcher gets this name and removes the file.
        File.Move(Assembly.GetExecutingAssembly().Location, destFileName);

        string source = string.Empty;
        string destination = string.Empty;

        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-d":
                    // A trailing -d or -s with no value throws here, outside the try, so nothing
                    // is logged.
                    destination = args[++i];
                    break;
                case "-s":
                    source = args[++i];
                    break;
            }
        }
        if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(destination)) return;
        string currentFile = string.Empty;
        try
        {
            var archive = ZipFile.OpenRead(source);
            string destinationRoot = Path.GetFullPath(destination);
            // The trailing separator stops a sibling such as "C:\app2" passing the prefix check
            // for "C:\app".
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }
            foreach (var entry in archive.Entries)
            {
                currentFile = entry.FullName;
                var fileName = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                // Rejects entries resolving outside the root, such as "..\x".
                if (!fileName.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException($"Archive entry is outside the destination folder: {entry.FullName}");
                }
                // Entry names ending in a separator are directories.
                if (Path.GetFileName(fileName).Length == 0)
                {
                    Directory.CreateDirectory(fileName);
                }
                else
                {
                    // An archive may list a file without an entry for its folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    entry.ExtractToFile(fileName, true);
                } 
            }
            Process.Start("QuaveRix.exe", $"-rtf {destFileName}");
        }
        catch (Exception e)
        {
            // Overwrites any earlier log.
            using (StreamWriter file = new StreamWriter("updater.log"))
            {
                await file.WriteLineAsync(string.Join(",", args));
                await file.WriteLineAsync(e.ToString());
                await file.WriteLineAsync(currentFile);
            }
            Console.WriteLine(e);
            MessageBox.Show("Ошибка при обновлении, пожалуйста переустановите приложение", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        Environment.Exit(0);
    }
}
