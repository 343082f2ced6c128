// Stand-in for the BelviLix COM server's type library (ProgId "MagiComSrv.BelviLix"): the COM interface
// as MagiCOM.cs calls it. The running BelviLix add-on provides the object; this assembly only declares it.
using System.Runtime.InteropServices;

namespace MagiComSrv
{
    /// <summary>
    /// The BelviLix COM interface. Negative results are errors; getLastError returns XML with ErrorMsg elements.
    /// </summary>
    [ComImport]
    [Guid("5D1E7A52-3B7C-4C8E-9A41-2F6B0C8D9E13")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface BelviLix
    {
        string getLastError();

        int getVersion();

        int getPartAtt(string partHandle, string attName, out string value);

        int setPartAtt(string partHandle, string attName, string value);

        int getPartAttPoint(string partHandle, string attName, out double x, out double y, out double z);

        int setPartAttPoint(string partHandle, string attName, double x, double y, double z);

        int getPartAttDouble(string partHandle, string attName, out double value);

        int setPartAttDouble(string partHandle, string attName, double value);

        int createPart(string xml, out string partHandle);

        int selectPart(string xml, out string handleList);

        int createConnectionStub(string xml, out string partHandle);

        int setBinVariableSize(int ivar, int sizeInBytes);

        int setBinVariableData(int ivar, int offsetInBytes, string hexData);

        int freeBinVariable(int ivar);

        int manageProductData(string xml);

        int erasePart(string xml);

        int movePart(string xml);

        int manageCalculationDatabase(string xml, out string xmlResults);

        int selectProduct(string xml);

        int calculate(string xml);
    }
}
