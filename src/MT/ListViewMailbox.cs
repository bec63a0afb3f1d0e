using UIWidgets;

namespace MT
{
    /// <summary>
    /// The mailbox's list: a ListViewMailboxComponent row per description.
    /// </summary>
    public class ListViewMailbox : ListViewCustom<ListViewMailboxComponent, ListViewMailboxDescription>
    {
    }
}
