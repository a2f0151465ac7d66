/*
 * Holds one license's data as private fields behind Get and Set method pairs, with no validation
 * and no relation enforced between fields, such as used count against capacity or start date
 * against end date. Unset fields keep their type defaults. LicenseUsageReporter passes a sequence
 * of these, obtained from UsageDataCollector, to UsageConfigurationBuilder to build the report
 * text.
 */
using System;

public sealed class LicenseRecord
{
	public Guid GetKey()
	{
		return _key;
	}

	public void SetKey(Guid value)
	{
		_key = value;
	}

	public string GetLabel()
	{
		return _label;
	}

	public void SetLabel(string value)
	{
		_label = value;
	}

	public string GetCategory()
	{
		return _category;
	}

	public void SetCategory(string value)
	{
		_category = value;
	}

	public string GetDescription()
	{
		return _description;
	}

	public void SetDescription(string value)
	{
		_description = value;
	}

	public int GetQuantity()
	{
		return _quantity;
	}

	public void SetQuantity(int value)
	{
		_quantity = value;
	}

	public DateTime GetStartDate()
	{
		return _startDate;
	}

	public void SetStartDate(DateTime value)
	{
		_startDate = value;
	}

	public DateTime GetEndDate()
	{
		return _endDate;
	}

	public void SetEndDate(DateTime value)
	{
		_endDate = value;
	}

	public int GetCapacity()
	{
		return _capacity;
	}

	public void SetCapacity(int value)
	{
		_capacity = value;
	}

	public int GetUsedCount()
	{
		return _usedCount;
	}

	public void SetUsedCount(int value)
	{
		_usedCount = value;
	}

	public DateTime GetLastSeen()
	{
		return _lastSeen;
	}

	public void SetLastSeen(DateTime value)
	{
		_lastSeen = value;
	}

	private Guid _key;

	private string _label;

	private string _category;

	private string _description;

	private int _quantity;

	private DateTime _startDate;

	private DateTime _endDate;

	private int _capacity;

	private int _usedCount;

	private DateTime _lastSeen;
}
