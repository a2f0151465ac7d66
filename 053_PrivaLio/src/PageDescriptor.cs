/*
 * Holds one page's number, title, state and sort order in private fields, each read and written
 * through a get/set pair that stores or returns the value as given.
 */
using PrivaLio;

internal sealed class PageDescriptor
{
    private int pageNumber;

    private string title;

    private PageState state;

    private int sortOrder;

    public int GetPageNumber()
    {
        return pageNumber;
    }

    public void SetPageNumber(int value)
    {
        pageNumber = value;
    }

    public PageState GetState()
    {
        return state;
    }

    public void SetState(PageState value)
    {
        state = value;
    }

    public string GetTitle()
    {
        return title;
    }

    /// <summary>
    /// Any string is stored, null included.
    /// </summary>
    public void SetTitle(string value)
    {
        title = value;
    }

    public int GetSortOrder()
    {
        return sortOrder;
    }

    /// <summary>
    /// Kept apart from the page number, so setting one leaves the other unchanged.
    /// </summary>
    public void SetSortOrder(int value)
    {
        sortOrder = value;
    }
}
