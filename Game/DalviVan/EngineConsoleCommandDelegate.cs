/*
 * A console command's handler: it receives every token of the typed line, the command name first.
 */
namespace DalviVan
{
	public delegate void EngineConsoleCommandDelegate(string[] args);
}
