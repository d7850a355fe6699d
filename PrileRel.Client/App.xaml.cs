using System.Windows;

namespace PrileRel.Client
{
	public partial class App : Application
    {
    }
}
