/*
 * Holds a square grid of module bits, one BitArray per row, either built empty for a version or
 * taken from the QRCoder package's data.
 */
using System.Collections;

namespace XLib.Drawing.QRCoder;

public class QRCodeData : IDisposable
{
   public List<BitArray> ModuleMatrix { get; set; }
   int                   _version;

   public QRCodeData(int version)
   {
      Version = version;

      int num = ModulesPerSideFromVersion(version);

      ModuleMatrix = [];
      for (int i = 0; i < num; i++)
      {
         ModuleMatrix.Add(new BitArray(num));
      }
   }

   /// <summary>
   /// Takes the module grid that the QRCoder package's generator made.
   /// </summary>
   public QRCodeData(global::QRCoder.QRCodeData data)
   {
      ModuleMatrix = data.ModuleMatrix;
   }

   int Version
   {
      set => _version = value;
   }

   static int ModulesPerSideFromVersion(int version)
   {
      // Each version adds 4 modules per side: version 1 gives 21 and version 2 gives 25.
      return 21 + ((version - 1) * 4);
   }

   public void Dispose()
   {
      ModuleMatrix = null;
      Version       = 0;
   }
}
