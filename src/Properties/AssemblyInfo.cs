using System.Reflection;

[assembly: AssemblyTitle("冠文檔案上傳")]
[assembly: AssemblyProduct("冠文檔案上傳")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
