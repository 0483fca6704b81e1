/*
 * Data-source contract for a recycled list: row count, row height, cells.
 */
namespace ElvoZa
{

	public interface IRecycleListDataSource
    {
		int NumberOfRow();
		float HeightForRow();
		RecycleItem CellForRowAtIndex(int index);

    }
}
