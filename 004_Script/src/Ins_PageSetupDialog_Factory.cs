/*
 * A Zenject placeholder factory whose Create returns a new Ins_PageSetupDialog.
 */
using Zenject;

public class Ins_PageSetupDialog_Factory : PlaceholderFactory<Ins_PageSetupDialog>
{
  
}
