/*
 * Contract for a factory model that restores itself from an XML file, initializes, checks
 * compliance and reports database and collector details per line name.
 */
namespace CleanupDb
{
    public interface IFactoryModel
    {
        IFactoryModel RestoreFromXML(string filePath);
        void Initialize();
        string CheckCompliance(string lineName);
        string CheckCollectorCompliance(string lineName);
        string GetDbConnectionString(string lineName);
        string GetCollectorName(string lineName);
        string GetCollectorLocation(string lineName);

    }
}
