// The resource tables of these texts were not shipped: each text comes back as its own name, as
// 070's ImageResources; the images as none.
internal static class LocalizedStrings
{
    internal static string GetMessage102() { return "GetMessage102"; }
    internal static string GetMessage68() { return "GetMessage68"; }
    internal static string GetMessage31() { return "GetMessage31"; }
    internal static string GetMessage18() { return "GetMessage18"; }
    internal static string GetMessage15() { return "GetMessage15"; }
    internal static string GetMessage16() { return "GetMessage16"; }
    internal static string GetMessage33() { return "GetMessage33"; }
    internal static string GetMessage51() { return "GetMessage51"; }
    internal static string GetMessage90() { return "GetMessage90"; }
    internal static string GetMessage82() { return "GetMessage82"; }
    internal static string GetMessage83() { return "GetMessage83"; }
    internal static string GetMessage77() { return "GetMessage77"; }
    internal static string GetMessage92() { return "GetMessage92"; }
    internal static string GetMessage91() { return "GetMessage91"; }
    internal static string GetMessage76() { return "GetMessage76"; }
    internal static string GetMessage88() { return "GetMessage88"; }
    internal static string GetMessage84() { return "GetMessage84"; }
    internal static string GetMessage86() { return "GetMessage86"; }
    internal static string GetMessage87() { return "GetMessage87"; }
    internal static string GetMessage85() { return "GetMessage85"; }
    internal static string GetMessage89() { return "GetMessage89"; }
    internal static string GetSectionTitleB() { return "GetSectionTitleB"; }
    internal static string GetSectionTitleC() { return "GetSectionTitleC"; }
    internal static string GetSectionTitleA() { return "GetSectionTitleA"; }
    internal static string GetMessage81() { return "GetMessage81"; }
    internal static string GetMessage70() { return "GetMessage70"; }
    internal static string GetMessage79() { return "GetMessage79"; }
    internal static string GetMessage80() { return "GetMessage80"; }
    internal static string GetMessage53() { return "GetMessage53"; }
    internal static string GetMessage55() { return "GetMessage55"; }
    internal static string GetMessage54() { return "GetMessage54"; }
    internal static string GetMessage103() { return "GetMessage103"; }
    internal static string GetMessage93() { return "GetMessage93"; }
    internal static string GetMessage02() { return "GetMessage02"; }
    internal static string GetMessage05() { return "GetMessage05"; }
    internal static string GetMessage14() { return "GetMessage14"; }
    internal static string GetMessage06() { return "GetMessage06"; }
    internal static string GetDomainControllerLabel() { return "GetDomainControllerLabel"; }
    internal static string GetReportHeader() { return "GetReportHeader"; }
    internal static string GetFinalNote() { return "GetFinalNote"; }
    internal static string GetMessage30() { return "GetMessage30"; }
    internal static string GetMessage59() { return "GetMessage59"; }
    internal static string GetMessage38() { return "GetMessage38"; }
    internal static string GetMessage41() { return "GetMessage41"; }
    internal static string GetMessage42() { return "GetMessage42"; }
    internal static string GetMessage40() { return "GetMessage40"; }
}

internal static class Strings
{
    internal static string ProgressDetailText() { return "ProgressDetailText"; }
    internal static string ProgressTitleText() { return "ProgressTitleText"; }
    internal static string ProgressMessageText() { return "ProgressMessageText"; }
    internal static string InfoDialogTitle() { return "InfoDialogTitle"; }
    internal static string ServerErrorCaption() { return "ServerErrorCaption"; }
    internal static string TypeLabel() { return "TypeLabel"; }
    internal static string ConnectionLabel() { return "ConnectionLabel"; }
    internal static string ValueUnknownFormat() { return "ValueUnknownFormat"; }
    internal static string WarningDialogMessage() { return "WarningDialogMessage"; }
}

namespace ADCR
{
    internal static class Resources
    {
        internal static string FrmChangedADObjects_NodestToTree_Changed { get { return "FrmChangedADObjects_NodestToTree_Changed"; } }
        internal static string FrmChangedADObjects_NodestToTree_Deleted { get { return "FrmChangedADObjects_NodestToTree_Deleted"; } }
        internal static string FrmChangedADObjects_NodestToTree_Added { get { return "FrmChangedADObjects_NodestToTree_Added"; } }
        internal static string FrmChangedADObjects_NodestToTree_New { get { return "FrmChangedADObjects_NodestToTree_New"; } }
        internal static string FrmChangedADObjects_NodestToTree_Type_X_Change_X { get { return "FrmChangedADObjects_NodestToTree_Type_X_Change_X"; } }
        internal static string FrmChangedADObjects_Cancel_Started_ChangedADObjectsPage_Onleave { get { return "FrmChangedADObjects_Cancel_Started_ChangedADObjectsPage_Onleave"; } }
        internal static string FrmChangedADObjects_Cancel_Yes { get { return "FrmChangedADObjects_Cancel_Yes"; } }
        internal static string FrmChangedADObjects_Cancel_No { get { return "FrmChangedADObjects_Cancel_No"; } }
        internal static string FrmChangedADObjects_Cancel_Catch_On_Leaving_ChangedADObjectsPage { get { return "FrmChangedADObjects_Cancel_Catch_On_Leaving_ChangedADObjectsPage"; } }
        // The name of the tree tag type it is compared with.
        internal static string SR_ADChangeDetails { get { return "ADChangeDetails"; } }
        internal static string FrmChangedADObjects_TreeView1_AfterSelect_Group { get { return "FrmChangedADObjects_TreeView1_AfterSelect_Group"; } }
        internal static string FrmChangedADObjects_TreeView1_AfterSelect_Member { get { return "FrmChangedADObjects_TreeView1_AfterSelect_Member"; } }
        internal static string FrmChangedADObjects_TreeView1_AfterSelect_Attribute_name { get { return "FrmChangedADObjects_TreeView1_AfterSelect_Attribute_name"; } }
        internal static string FrmChangedADObjects_TreeView1_AfterSelect_Attribute_value { get { return "FrmChangedADObjects_TreeView1_AfterSelect_Attribute_value"; } }
        internal static string FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_ { get { return "FrmChangedADObjects_TreeView1_AfterSelect__EMPTY_"; } }
        internal static string SR_ADChangeElem { get { return "ADChangeElem"; } }
        internal static string Btn_Changed_OrgUnit_Value { get { return "Btn_Changed_OrgUnit_Value"; } }
        internal static string FrmChangedADObjects_InitializeComponent_New_value { get { return "FrmChangedADObjects_InitializeComponent_New_value"; } }
        internal static string FrmChangedADObjects_InitializeComponent_Attribute { get { return "FrmChangedADObjects_InitializeComponent_Attribute"; } }
        internal static string FrmChangedADObjects_InitializeComponent_Select_any_attribute_to_show_its_modified_and_original_value { get { return "FrmChangedADObjects_InitializeComponent_Select_any_attribute_to_show_its_modified_and_original_value"; } }
        internal static string FrmChangedADObjects_InitializeComponent_Changed_Active_Directory_objects { get { return "FrmChangedADObjects_InitializeComponent_Changed_Active_Directory_objects"; } }
        internal static string info_label_new_val_info { get { return "info_label_new_val_info"; } }
    }
}

internal static class GUIStrings
{
    internal static string Step5aCliPageTitle { get { return "Step5aCliPageTitle"; } }
    internal static string Step5aCliPageLabel { get { return "Step5aCliPageLabel"; } }
}
