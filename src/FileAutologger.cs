/*
 * Copies every Unity log message into a new HTML file under persistentDataPath/Logs. Nothing is
 * written until Start is called on the lazily created Instance. Start creates a file named from
 * the product, version and time, writes the page header, and then subscribes WriteToFile. From
 * then on, each message is appended as a colored paragraph with its stack trace.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;

public class FileAutologger 
{
	private static FileAutologger _instance;
	private string _logFullPath;
	
	public static FileAutologger Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FileAutologger();
			}
			
			return _instance;
		}
	}
	
	public void Start()
	{
		CreateFile();
		Application.logMessageReceived += WriteToFile;
	}
	
	private void WriteToFile(string msg, string stackTrace, LogType type)
	{
		if (String.IsNullOrEmpty(_logFullPath))
		{
			return;
		}
		
		string color = GetColor(type);
		
		string log = String.Format("<p><font color=\"{0}\"><b>[MESSAGE]</b><br>{1}</font><br><font color=\"808080\"><b>[STACK TRACE]</b><br>{2}</font></p>", color, msg, stackTrace);		
		File.AppendAllText(_logFullPath, log);
	}
	
	private string GetColor(LogType type)
	{
		switch(type)
		{
		case LogType.Error:
		case LogType.Assert:
		case LogType.Exception:
			return "red";
			
		case LogType.Warning:
			return "cc9900";
			
		default:
			return "3333ff";
		}
	}
	
	private void CreateFile()
	{
		string folder = Application.persistentDataPath + "/Logs/";
		_logFullPath = folder + fileName;
		
		// GetDirectoryName strips the file name and leaves the Logs folder.
		// Directory.CreateDirectory does nothing if that folder already exists.
		Directory.CreateDirectory(Path.GetDirectoryName(_logFullPath));
		
		// Create file
		System.IO.StreamWriter newFile = File.CreateText(_logFullPath);
		// CreateText leaves the file empty. Closing the writer at once releases the file so that
		// AppendAllText can open it.
		newFile.Close();
		
		File.AppendAllText(_logFullPath, htmlHeader);
		
		Debug.Log("Log file created at path: " + _logFullPath);
	}
	
	private string htmlHeader
	{
		get
		{
			string header = String.Format("<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><title>{0}</title></head><body>",title);
			return header;
		}
	}
	
	private string title
	{
		get
		{
			string title = String.Format("{0} v{1}", Application.productName, Application.version);
			return title;
		}
	}
	
	private string fileName
	{
		get
		{
			CultureInfo format = new CultureInfo("ru-RU");
			
			// The date uses dd.MM.yy on DateTime.Now itself. Hour, minute and second are passed as
			// strings, on which HH, mm and ss have no effect, so 9 seconds shows as 9s rather than
			// 09s.
			string filename = String.Format("Log for {0} at {1:dd.MM.yy} {2:HH}h{3:mm}m{4:ss}s.html", 
											title, System.DateTime.Now,
											System.DateTime.Now.Hour.ToString(format), 
											System.DateTime.Now.Minute.ToString(format), 
											System.DateTime.Now.Second.ToString(format));
			
			return filename;	
		}
	}
}
