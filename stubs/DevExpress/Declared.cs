// Stand-ins for DevExpress types that the main form only declares as fields: nothing calls them,
// and the designer leaves such fields unset.
namespace DevExpress.XtraBars
{
    public class BarManager { }
    public class BarToggleSwitchItem { }
    public class BarDockControl { }
    public class BarEditItem { }
    public class SkinBarSubItem { }
    public class BarToolbarsListItem { }
    public class BarLinkContainerItem { }
    public class BarListItem { }
    public class BarCheckItem { }
    public class BarStaticItem { }
    public class BarHeaderItem { }
}

namespace DevExpress.Utils
{
    public class WorkspaceManager { }
}

namespace DevExpress.Utils.Behaviors
{
    public class BehaviorManager { }
}

namespace DevExpress.Data.Controls
{
    public class ControlRowSource { }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemGridLookUpEdit { }
    public class RepositoryItemMarqueeProgressBar { }
    public class RepositoryItemTextEdit { }
    public class RepositoryItemCheckedComboBoxEdit { }
    public class RepositoryItemComboBox { }
    public class RepositoryItemTimeSpanEdit { }
    public class RepositoryItemProgressBar { }
}
