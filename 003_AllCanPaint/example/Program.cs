// Example host of AllCanPaint.dll (the WMS program that loads it is not in the repository):
//   mono AllCanPaintExample.exe <plan id> <document number> [copies] [preview]
// The printer comes from ini/PrintName.ini (key = plan id; empty = the default printer).
using System;
using System.Windows.Forms;
using AllCanPaint;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        WMS.PubVar.sqlstr = "Server=127.0.0.1;Port=3306;Database=allcanpaint;User ID=wms;Password=Wms#2026";
        var print = new PrintDll(args[0]);
        print.SetDYCiShu(args[1], args.Length > 2 ? int.Parse(args[2]) : 1);
        if (args.Length > 3 && args[3] == "preview")
        {
            print.printPreView();
            return;
        }
        print.print();
        Console.WriteLine("The job is queued; press Enter to exit once it has printed.");
        Console.ReadLine();
    }
}
