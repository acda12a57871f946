/// <summary>
/// A list entry that shows one data item; UI_DataList sets Data on each entry it creates.
/// </summary>
public interface IDataApplyable<T>
{
	T Data { get; set; }
}
