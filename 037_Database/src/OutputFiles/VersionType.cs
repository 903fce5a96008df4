namespace Quadconverter.OutputFiles
{
	// kind of a CVersionInfo entry: plug-ins sort before templates
	enum VersionType { PlugIn, Template }
}
