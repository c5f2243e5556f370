/*
 * Handles the configure button inside a companion product template. It finds the companion product
 * whose checkbox text matches that of the clicked button's data context. If that product names a
 * secondary sequence present in the layout settings, it loads that sequence's pages into the UI
 * sequence and moves to the next page.
 */
using System;
using System.Windows;

namespace SetupPagesLib
{
    public partial class SetupPagesLibStyles : ResourceDictionary
    {
        public void Button_ClickConfigureSelectedProduct(
            object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button configureButton = sender as System.Windows.Controls.Button;
            var dc = configureButton.DataContext as WixInstallBA.CompanionProductViewModel;

            foreach(WixInstallBA.CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {
                if (item.CheckBoxContent == dc.CheckBoxContent)
                {
                    // If no sequence name is given, or no layout sequence has that action, the
                    // loop stops and the click does nothing.
                    if (string.IsNullOrEmpty(dc.SecSeqName))
                    {
                        break;
                    }
                    WixInstallBA.SecondarySequence subSeq =
                            WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => scSeq.Action == dc.SecSeqName);
                    if (subSeq == null)
                    {
                        break;
                    }

                    WixInstallBA.WixInstallBA.SetupView.UpdateSecondaryProductUISequenceItems(subSeq);
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
                    return;
                }
            }
        }
    }
}
