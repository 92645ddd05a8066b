/*
 * Bundles a chosen UnitInfo with the Downloadable item showing it, plus an optional Unit that
 * stays null unless passed.
 */
using Mibeza.Content;

public class DownloadableSelection
{
	public UnitInfo selectedUnit;

	public Unit unit;

	public Downloadable downloadable;

	public DownloadableSelection(UnitInfo selection, Downloadable downloadable, Unit unit = null)
	{
		selectedUnit = selection;
		this.downloadable = downloadable;
		this.unit = unit;
	}
}
