#if !__MonoCS__   //Not (yet, need to find the mono equivalent) available in MonoTouch
using Shotcrete;
using UserInterfaceLibrary.WindowServices;

namespace Shotcrete_Analysis.WindowFactories
{
	public class ShotcreteWindowServices
	{
		public RawWindowService RawWindowService { get; }
		public GenerateReportWindowService GenerateReportWindow { get; }
		public ImportDataWindowService ImportDataWindowService { get; }
		public ColorMapDialogService ColorMapDialogService { get; }
		public OptimisedRegistrationSettingsDialogService OptimisedRegistrationSettingsDialogService { get; }
        
		public ShotcreteWindowServices(ShotcreteDataProvider dataProvider)
		{
			RawWindowService = new RawWindowService(dataProvider);
			GenerateReportWindow = new GenerateReportWindowService(dataProvider);
			ColorMapDialogService = new ColorMapDialogService(dataProvider);
			ImportDataWindowService = new ImportDataWindowService(dataProvider);
			OptimisedRegistrationSettingsDialogService = new OptimisedRegistrationSettingsDialogService(dataProvider);
		}
	}
}
#endif
