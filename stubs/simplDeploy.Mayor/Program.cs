// Stand-in for the installer simplDeploy.Mayor, which is another program: it installs nothing,
// prints the folder it runs in and the arguments the package passed on, and exits 0.
namespace SimplDeploy.Mayor
{
    using System;

    public class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine($"simplDeploy.Mayor stand-in in '{AppDomain.CurrentDomain.BaseDirectory}' with arguments '{string.Join(" ", args)}'");
        }
    }
}
