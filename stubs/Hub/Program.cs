// Stands in for the hub server: `dotnet run --project stubs/Hub -- --urls http://127.0.0.1:5080`
// (options in HubServer.Create).
namespace ZalnoTec.Hub
{
    public static class Program
    {
        public static void Main(string[] args) => HubServer.Create(args).Run();
    }
}
