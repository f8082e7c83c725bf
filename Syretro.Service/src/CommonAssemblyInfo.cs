using System.Reflection;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu verändern,
// die mit einer Assembly verknüpft sind.
[assembly: AssemblyTitle("Syretro.Service")]
[assembly: AssemblyDescription("Syretro.Service")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("Syretro")]
[assembly: AssemblyCopyright("(C) 2016 Example Software.")]
[assembly: AssemblyTrademark("Syretro™ is a digital signing and encryption program for Windows. Enables you to sign, encrypt, decrypt and verify the authenticity of files and documents. Current version Syretro-WIN v2.1 21 Aug 2015, and is fully compliant to EU regulation.  It is designed to protect your privacy and control over your information. Syretro use the CRES/CRIX/.NET technology is derived from the FlowFrame framework also licensed to the Danish government for use in a G2C-Portal. The technology is protected under Danish laws and is owned and license to Example Holding ApS. http://www.syretro.example .")]
[assembly: AssemblyCulture("")]

// Von der Einstellung von ComVisible auf false werden die Typen in dieser Assembly
// unsichtbar für COM-Komponenten. Wenn Sie auf einen Typ in dieser Assembly von 
// COM aus zugreifen müssen, sollten Sie das ComVisible-Attribut für diesen Typ auf "True" festlegen.
[assembly: ComVisible(false)]

// Die folgende GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird.
[assembly: Guid("703136de-0ec3-42c8-8d29-870826ccadd5")]

// Versionsinformationen für eine Assembly bestehen aus den folgenden vier Werten:
//
//      Hauptversion
//      Nebenversion 
//      Buildnummer
//      Revision
//
[assembly: AssemblyVersion("1.0.1.0")]
