/*
 * Checks that each control can be constructed, placed in a form and given a window handle, and
 * that construction loads the image lists and the picture button's image. The assembly attribute
 * turns off parallel runs for all test classes, since tests share the connector's static data, the
 * client and Application.OpenForms.
 */
using System;
using System.Windows.Forms;
using LyncPlus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ControlsTests
{
    [Fact]
    public void EveryControlShowsInAForm()
    {
        // Clears any directory string left behind by earlier tests before the address book is
        // shown.
        LyncCLRConnector.XmlData = "";
        Control[] controls = { new LyncPlusOrganizationCtrl(), new LyncPlusOrgCtrl(), new LyncplusConversationCtrl(),
            new LyncLocalHistoryCtrl(), new LyncIMUICtrl(), new LyncMainUICtrl(), new LyncCLRConnector(),
            new LyncPlusAsynCtrl(), new LyncPlusBottomCtrl() };
        Assert.Equal(11, Host.Field<ImageList>(controls[0], "imgState").Images.Count);
        Assert.Equal(9, Host.Field<ImageList>(controls[0], "imageListPresence2").Images.Count);
        Assert.NotNull(Host.Field<ToolStripButton>(controls[2], "PictureButton").Image);
        foreach (Control control in controls)
        {
            using (Form form = new Form())
            {
                form.Controls.Add(control);
                form.Show();
                // DoEvents lets pending messages for the newly shown form run before the check.
                Application.DoEvents();
                Assert.True(control.IsHandleCreated);
            }
        }
    }
}
