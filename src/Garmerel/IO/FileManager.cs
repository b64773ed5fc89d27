namespace Garmerel.IO
{
	using System;
	using System.IO;
	using UnityEngine;

	/// <summary>
	/// Thin wrappers over System.IO. They throw a plain Exception when an expected file is missing
	/// or already present, or when the name is empty.
	/// </summary>
	public class FileManager
	{
        /// <summary>
        /// Static, so one current path is shared by all callers. It is null until SetCurrentPath is
        /// called.
        /// </summary>
        protected static string currentPath;

        public static string GetPersistentDataPath()
        {
            string path = Application.persistentDataPath;
            return path;
        }
        /// <summary>
        /// Gets the current path.
        /// </summary>
        /// <returns>The current path.</returns>
        public static string GetCurrentPath()
        {
            return currentPath;
        }

        /// <summary>
        /// Sets the current path.
        /// </summary>
        /// <param name="path">Path.</param>
        public static void SetCurrentPath(string path)
        {
            currentPath = path;
        }

        /// <summary>
        /// Gets the relative file path.
        /// </summary>
        /// <returns>The relative file path.</returns>
        /// <param name="fileName">File name.</param>
        public static string GetRelativeFilePath(string fileName)
        {
            // Plain concatenation with no separator: "Data/" + "a.txt" gives "Data/a.txt", but
            // "Data" + "a.txt" gives "Dataa.txt". Before SetCurrentPath the null path yields just
            // the file name.
            string path = GetCurrentPath() + fileName;
            return path;
        }

        /// <summary>
        /// Creates the file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void CreateFile(string fileName)
        {
            // Throws if the file already exists, so this never overwrites.
            ValidateFileDoesNotExist(fileName);
            CreateDirectory(Path.GetDirectoryName(fileName));
            FileStream newFileStream = File.Create(fileName);
            // File.Create returns an open stream. Closing it releases the file for later reads and
            // writes.
            newFileStream.Close();
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="directoryName">Directory name.</param>
        public static void CreateDirectory(string directoryName)
        {
            // An empty name, the directory part of a plain file name, is the working directory.
            if (directoryName.Length > 0 && !GetDirectoryExists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        /// Gets the directory exists.
        /// </summary>
        /// <returns><c>true</c>, if directory exists was gotten, <c>false</c> otherwise.</returns>
        /// <param name="directoryName">Directory name.</param>
        public static bool GetDirectoryExists(string directoryName)
        {
            bool value = Directory.Exists(directoryName);
            return value;
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void DeleteFile(string fileName)
        {
            // Throws when the file is missing, where File.Delete alone would do nothing.
            ValidateFileExists(fileName);
            File.Delete(fileName);
        }

        /// <summary>
        /// Gets the file exists.
        /// </summary>
        /// <returns><c>true</c>, if file exists was gotten, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public static bool GetFileExists(string fileName)
        {
            ValidateFileName(fileName);

            bool value = File.Exists(fileName);

            return value;
        }

        /// <summary>
        /// Gets the file contents.
        /// </summary>
        /// <returns>The file contents.</returns>
        /// <param name="fileName">File name.</param>
        public static string GetFileContents(string fileName)
        {
            ValidateFileExists(fileName);

            string value = File.ReadAllText(fileName);

            return value;
        }

        /// <summary>
        /// Sets the file contents.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="fileContentsNew">File contents new.</param>
        public static void SetFileContents(string fileName, string fileContentsNew)
        {
            ValidateFileExists(fileName);

            File.WriteAllText(fileName, fileContentsNew);
        }

        /// <summary>
        /// Appends the file contents.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="fileContentsNew">File contents new.</param>
        public static void AppendFileContents(string fileName, string fileContentsNew)
        {
            // Reads the whole file and rewrites it. Both steps throw if the file does not exist.
            string fileContents = GetFileContents(fileName);
            fileContents += fileContentsNew;
            SetFileContents(fileName, fileContents);
        }

        /// <summary>
        /// Prependfiles the contents.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="fileContentsNew">File contents new.</param>
        public static void PrependFileContents(string fileName, string fileContentsNew)
        {
            // Same read-and-rewrite as AppendFileContents, with the new text placed first.
            string fileContents = GetFileContents(fileName);
            fileContents = fileContentsNew + fileContents;
            SetFileContents(fileName, fileContents);
        }

        /// <summary>
        /// Truncates the file contents.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static void TruncateFileContents(string fileName)
        {
            // Requires the file to exist. The file is kept, with zero length.
            SetFileContents(fileName, string.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether the file name is valid.
        /// </summary>
        /// <value><c>true</c> if file name is valid; otherwise, <c>false</c>.</value>
        protected static bool GetFileNameIsValid(string fileName)
        {
            // Only an empty name is rejected. A null name throws NullReferenceException from
            // Length.
            bool value = (fileName.Length > 0);
            return value;
        }

        /// <summary>
        /// Validates the name of the file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        protected static void ValidateFileName(string fileName)
        {
            bool isValid = GetFileNameIsValid(fileName);

            if (!isValid)
            {
                throw new Exception("Invalid file name");
            }
        }

        /// <summary>
        /// Validates the file exists.
        /// </summary>
        /// <param name="fileName">File name.</param>
        protected static void ValidateFileExists(string fileName)
        {
            // Goes through GetFileExists, so an empty name fails with "Invalid file name" before
            // the existence check.
            bool fileExists = GetFileExists(fileName);

            if (!fileExists)
            {
                throw new Exception("File does not exist");
            }
        }

        /// <summary>
        /// Validates the file does not exist.
        /// </summary>
        /// <param name="fileName">File name.</param>
        protected static void ValidateFileDoesNotExist(string fileName)
        {
            bool fileExists = GetFileExists(fileName);

            if (fileExists)
            {
                throw new Exception("File already exists");
            }
        }
    }
}
