// The files import both System.Windows.Forms and the pendant's DRAVEVIO.Robotics.Tps.Windows.Forms,
// which both have a PictureBox; where a file names it plainly (AppButtonMenu) it creates the
// System.Windows.Forms one, and an alias is looked up before the imported namespaces.
global using PictureBox = System.Windows.Forms.PictureBox;
