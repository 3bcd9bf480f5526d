/*
 * Holds the parts of a scanned product code as bindable properties and parses a GS1 DataMatrix
 * string into them. DecryptDataMatrix reads the application identifiers at fixed positions, some
 * counted from the start of the trimmed text and some from its end. It fills a new instance and
 * returns it only when all six identifiers are found; otherwise it returns null. stringBetween is
 * a standalone static helper that extracts the text between two markers.
 */
using System;
using Prism.Mvvm;

namespace ALROLIN.Models
{
    public class IdentificationProduit : BindableBase
    {
        /// <summary>
        /// This stays empty until a successful parse copies the whole trimmed input into it.
        /// </summary>
        private string _flashValue = "";
        public string FlashValue
        {
            get { return _flashValue; }
            set { SetProperty(ref _flashValue, value); }
        }

        private string _gtin;
        public string GTIN
        {
            get { return _gtin; }
            set { SetProperty(ref _gtin, value); }
        }

        private string _productionDate;
        public string ProductionDate
        {
            get { return _productionDate; }
            set { SetProperty(ref _productionDate, value); }
        }

        private string _batchLot;
        public string BatchLot
        {
            get { return _batchLot; }
            set { SetProperty(ref _batchLot, value); }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        private string _additionalID;
        public string AdditionalID
        {
            get { return _additionalID; }
            set { SetProperty(ref _additionalID, value); }
        }

        private string _origin;
        public string Origin
        {
            get { return _origin; }
            set { SetProperty(ref _origin, value); }
        }

        /// <summary>
        /// Leaves this instance unchanged and returns a new object. It returns null when any
        /// identifier is missing, when the text is too short for the fixed offsets, or when data is
        /// null, since every exception is caught.
        /// </summary>
        public IdentificationProduit DecryptDataMatrix(string data)
        {
            try
            {
                data = data.Trim();
                IdentificationProduit itemIdentificationProduit = new IdentificationProduit();
                int cpt = 0;

                string AI_GTIN = "01"; //fixed 14
                string AI_ProductionDate = "11"; //fixed 6
                string AI_BatchLot = "10"; //variable
                string AI_SerialNumber = "21";
                string AI_AdditionalID = "240";
                string AI_Origin = "422";

                // Index 0 is skipped. The GTIN identifier sits at 1-2 with its 14 digits at 3-16,
                // and the date identifier sits at 17-18 with six digits at 19-24.
                if (data.Substring(1, 2) == AI_GTIN)
                {
                    itemIdentificationProduit.GTIN = data.Substring(3, 14);
                    cpt++;
                }

                if (data.Substring(17, 2) == AI_ProductionDate)
                {
                    itemIdentificationProduit.ProductionDate = data.Substring(19, 6);
                    cpt++;
                }

                if (data.Substring(25, 2) == AI_BatchLot)
                {
                    // The batch runs from index 27 up to 26 characters before the end. Those last
                    // 26 characters hold the three tail fields, each preceded by one character.
                    // For a 60-character input, the batch is 27-33 (length 7), serial 35-40,
                    // additional ID 42-52 and origin 54-59. Inputs under 53 characters give a
                    // negative length and throw.
                    itemIdentificationProduit.BatchLot = data.Substring(27, data.Length-53);
                    cpt++;
                }

                string endOfData = data.Substring(data.Length - 6);
                if (endOfData.Substring(0,3) == AI_Origin)
                {
                    itemIdentificationProduit.Origin = endOfData.Substring(3);
                    cpt++;
                }

                string secondEndOfData = data.Substring(data.Length - 18, 11);

                if (secondEndOfData.Substring(0, 3) == AI_AdditionalID)
                {
                    itemIdentificationProduit.AdditionalID = secondEndOfData.Substring(3);
                    cpt++;
                }

                string thirdEndOfData = data.Substring(data.Length - 25, 6);

                if (thirdEndOfData.Substring(0, 2) == AI_SerialNumber)
                {
                    itemIdentificationProduit.SerialNumber = thirdEndOfData.Substring(2);
                    cpt++;
                }

                // All six identifiers must match; a partial match returns null rather than a
                // half-filled object.
                if (cpt == 6)
                {
                    itemIdentificationProduit.FlashValue = data;
                    return itemIdentificationProduit;
                }
                else
                {
                    return null;
                }


            }
            catch
            {
                return null;
            }


        }

        /// <summary>
        /// Returns the text between the first Start and the first End after it. It returns "" when
        /// either marker is absent or when End occurs only before Start. For example, ("a[b]c",
        /// "[", "]") gives "b".
        /// </summary>
        public static string stringBetween(string Source, string Start, string End)
        {
            string Result = "";
            if (Source.Contains(Start) && Source.Contains(End))
            {
                int Start_Len = Source.IndexOf(Start, 0) + Start.Length;
                int End_Len = Source.IndexOf(End, Start_Len);
                if (End_Len < 0)
                {
                    return Result;
                }
                Result = Source.Substring(Start_Len, End_Len - Start_Len);
                return Result;
            }
            else
            {
                return Result;
            }
        }


    }
}
