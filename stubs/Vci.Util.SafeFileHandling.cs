// Stand-in for the host program (Siemens.Automation.Vci.Util.SafeFileHandling), not the real host: a small working replacement.
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace Siemens.Automation.Vci.Util.SafeFileHandling
{
    public interface ISafeDirectoryInfo
    {
        DirectoryInfo DirectoryInfo { get; }

        string Name { get; }

        string FullName { get; }

        ISafeDirectoryInfo Parent { get; }

        bool Exists { get; }

        FileAttributes Attributes { get; }

        DirectorySecurity GetAccessControl();

        ISafeFileInfo[] GetValidFiles();

        ISafeDirectoryInfo[] GetValidDirectories();

        string[] GetInvalidFileNames();

        string[] GetInvalidDirectoryNames();
    }

    public interface ISafeFileInfo
    {
        FileInfo FileInfo { get; }

        string Name { get; }

        string FullName { get; }

        string DirectoryName { get; }

        ISafeDirectoryInfo Directory { get; }

        bool Exists { get; }

        long Length { get; }

        DateTime LastWriteTime { get; }

        FileAttributes Attributes { get; }
    }

    public interface ISafeRelativeFilePath
    {
        string RelativePath { get; }
    }

    internal static class SafePath
    {
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length < 256 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static string WithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? path : path + Path.DirectorySeparatorChar;
        }

        // The host is a Windows program: a backslash is a separator here too.
        public static string FromHost(string path)
        {
            return path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string Normalize(string relativePath)
        {
            return (relativePath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }

    public class SafeDirectoryInfo : ISafeDirectoryInfo
    {
        private SafeDirectoryInfo(DirectoryInfo directoryInfo)
        {
            DirectoryInfo = directoryInfo;
        }

        public static bool TryCreate(string fullPath, out ISafeDirectoryInfo directoryInfo)
        {
            directoryInfo = null;
            fullPath = SafePath.FromHost(fullPath);
            if (string.IsNullOrWhiteSpace(fullPath) || fullPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(fullPath))
            {
                return false;
            }
            try
            {
                directoryInfo = new SafeDirectoryInfo(new DirectoryInfo(Path.GetFullPath(fullPath)));
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException)
            {
                return false;
            }
        }

        public DirectoryInfo DirectoryInfo { get; }

        public string Name => DirectoryInfo.Name;

        public string FullName => SafePath.WithSeparator(DirectoryInfo.FullName);

        public ISafeDirectoryInfo Parent => DirectoryInfo.Parent == null ? null : new SafeDirectoryInfo(DirectoryInfo.Parent);

        public bool Exists
        {
            get
            {
                DirectoryInfo.Refresh();
                return DirectoryInfo.Exists;
            }
        }

        public FileAttributes Attributes => DirectoryInfo.Attributes;

        public DirectorySecurity GetAccessControl()
        {
            if (!Directory.Exists(DirectoryInfo.FullName))
            {
                throw new DirectoryNotFoundException(DirectoryInfo.FullName);
            }
            Directory.GetFileSystemEntries(DirectoryInfo.FullName);
            try
            {
                return DirectoryInfo.GetAccessControl();
            }
            catch (PlatformNotSupportedException)
            {
                return new DirectorySecurity();
            }
            catch (NotImplementedException)
            {
                return new DirectorySecurity();
            }
        }

        public ISafeFileInfo[] GetValidFiles()
        {
            return DirectoryInfo.GetFiles().Where(f => SafePath.IsValidName(f.Name)).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                .Select(f => (ISafeFileInfo)new SafeFileInfo(f)).ToArray();
        }

        public ISafeDirectoryInfo[] GetValidDirectories()
        {
            return DirectoryInfo.GetDirectories().Where(d => SafePath.IsValidName(d.Name)).OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                .Select(d => (ISafeDirectoryInfo)new SafeDirectoryInfo(d)).ToArray();
        }

        public string[] GetInvalidFileNames()
        {
            return DirectoryInfo.GetFiles().Where(f => !SafePath.IsValidName(f.Name)).Select(f => f.Name).ToArray();
        }

        public string[] GetInvalidDirectoryNames()
        {
            return DirectoryInfo.GetDirectories().Where(d => !SafePath.IsValidName(d.Name)).Select(d => d.Name).ToArray();
        }

        public override bool Equals(object obj)
        {
            return obj is ISafeDirectoryInfo other && string.Equals(other.FullName, FullName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    public class SafeFileInfo : ISafeFileInfo
    {
        internal SafeFileInfo(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        public static bool TryCreate(string fullPath, out ISafeFileInfo fileInfo)
        {
            fileInfo = null;
            fullPath = SafePath.FromHost(fullPath);
            if (string.IsNullOrWhiteSpace(fullPath) || fullPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(fullPath))
            {
                return false;
            }
            try
            {
                var info = new FileInfo(Path.GetFullPath(fullPath));
                if (!SafePath.IsValidName(info.Name))
                {
                    return false;
                }
                fileInfo = new SafeFileInfo(info);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException)
            {
                return false;
            }
        }

        public static bool TryCreate(ISafeDirectoryInfo directory, ISafeRelativeFilePath relativePath, out ISafeFileInfo fileInfo)
        {
            fileInfo = null;
            if (directory == null || relativePath == null || string.IsNullOrEmpty(relativePath.RelativePath))
            {
                return false;
            }
            return TryCreate(Path.Combine(directory.FullName, relativePath.RelativePath), out fileInfo);
        }

        public FileInfo FileInfo { get; }

        public string Name => FileInfo.Name;

        public string FullName => FileInfo.FullName;

        public string DirectoryName => FileInfo.DirectoryName;

        public ISafeDirectoryInfo Directory
        {
            get
            {
                SafeDirectoryInfo.TryCreate(FileInfo.DirectoryName, out var directory);
                return directory;
            }
        }

        public bool Exists
        {
            get
            {
                FileInfo.Refresh();
                return FileInfo.Exists;
            }
        }

        public long Length
        {
            get
            {
                FileInfo.Refresh();
                return FileInfo.Exists ? FileInfo.Length : 0;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                FileInfo.Refresh();
                return FileInfo.LastWriteTime;
            }
        }

        public FileAttributes Attributes => FileInfo.Attributes;

        public override bool Equals(object obj)
        {
            return obj is ISafeFileInfo other && string.Equals(other.FullName, FullName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    public class SafeRelativeFilePath : ISafeRelativeFilePath
    {
        private SafeRelativeFilePath(string relativePath)
        {
            RelativePath = relativePath;
        }

        public string RelativePath { get; }

        // "" is allowed; rooted paths, invalid characters and ".." segments are rejected.
        public static ISafeRelativeFilePath Create(string relativePath)
        {
            string normalized = SafePath.Normalize(relativePath).Trim();
            if (normalized.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(normalized)
                || normalized.Split(Path.DirectorySeparatorChar).Any(s => s == ".."))
            {
                throw new ArgumentException("Not a valid relative file path: " + relativePath, nameof(relativePath));
            }
            return new SafeRelativeFilePath(normalized);
        }

        public static bool TryCreate(ISafeFileInfo file, ISafeDirectoryInfo rootDirectory, out ISafeRelativeFilePath relativePath)
        {
            relativePath = null;
            if (file == null || rootDirectory == null)
            {
                return false;
            }
            string root = rootDirectory.FullName;
            if (!file.FullName.StartsWith(root, StringComparison.Ordinal) || file.FullName.Length == root.Length)
            {
                return false;
            }
            relativePath = new SafeRelativeFilePath(file.FullName.Substring(root.Length));
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is ISafeRelativeFilePath other && string.Equals(other.RelativePath, RelativePath, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return RelativePath.GetHashCode();
        }

        public override string ToString()
        {
            return RelativePath;
        }
    }
}
