using Eto.Drawing;
using Eto.Forms;
using HIVE.UIUX;
using HIVE.Properties;
using Rhino.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace HIVE.Utilities
{
    /// <summary>
    /// Provides secure storage for user acceptance of the EULA. 
    /// Uses AES encryption for confidentiality and HMAC-SHA256 for integrity.
    /// Arrangement of data within the data file is as follows: IV (16 bytes) + ciphertext + HMAC-SHA256 hash (32 bytes).
    /// </summary>
    public static class EULAStore
    {
        #region Private Static Fields

        // Directory paths for storing files
        private static readonly string _AppDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "HIVE");

        // Obscure subdirectory to mimic an internal system library
        private static readonly string _ObscureSubDir = Path.Combine(
            _AppDataDir,
            "SystemPreferences",
            "Cache"
        );

        // File paths for key and data files
        private static readonly string _KeyFilePath = Path.Combine(_ObscureSubDir, "syscache.dbx");

        /// <summary>
        /// Static initializers run in declaration order, so these paths must stay below
        /// _ObscureSubDir. Placed above it, they would combine with a null field and throw.
        /// </summary>
        private static readonly string _HMACKeyFilePath = Path.Combine(
            _ObscureSubDir,
            "runtime_patch.tmp"
        );

        private static readonly string _DataFilePath = Path.Combine(
            _ObscureSubDir,
            "platform_index.cfg"
        );

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Ensures that the key files exist. If not, generates new random keys.
        /// </summary>
        public static void EnsureKeys()
        {
            // Directory.CreateDirectory also creates any missing parent folders and does nothing
            // if the folder already exists.
            if (!Directory.Exists(_ObscureSubDir))
            {
                Directory.CreateDirectory(_AppDataDir);
                Directory.CreateDirectory(_ObscureSubDir);
            }

            // A key is generated only when its file is missing, so an existing key is never
            // replaced. Replacing either key would make an existing data file fail the HMAC check
            // or decryption, and it would then read as not accepted.
            if (!File.Exists(_KeyFilePath))
            {
                // 32 random bytes give a 256-bit AES key. The HMAC key below has the same length.
                byte[] newKey = GenerateRandomBytes(32);
                CrossPlatformKeyProtector.SaveProtectedKey(_KeyFilePath, newKey);
            }

            if (!File.Exists(_HMACKeyFilePath))
            {
                byte[] newHmacKey = GenerateRandomBytes(32);
                CrossPlatformKeyProtector.SaveProtectedKey(_HMACKeyFilePath, newHmacKey);
            }
        }

        /// <summary>
        /// Checks if the user has accepted the EULA.
        /// Returns true if the file exists and decrypts to "Accepted".
        /// </summary>
        public static bool UserAcceptedEULA()
        {
            // Every failure counts as "not accepted": a missing key file, a failed key load, a
            // padding error or a null result. The comparison is exact and case-sensitive.
            try
            {
                string content = ReadEncryptedAcceptance();
                return (content == "Accepted");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypts and writes the EULA acceptance status to the file.
        /// 
        /// Arrangement of data in the file:
        /// [16 bytes IV] [Encrypted Plaintext...] [32 bytes HMAC-SHA256 hash]
        /// </summary>
        /// <param name="plainText">The text to be encrypted, typically "Accepted".</param>
        public static void SaveEncryptedAcceptance(string plainText)
        {
            // Keys are created before they are loaded, so the first save also creates both key
            // files. The read path does not create them.
            EnsureKeys();

            byte[] aesKey = LoadKey();
            byte[] hmacKey = LoadHMACKey();

            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                // A fresh random IV is made on every save, so saving the same text twice gives
                // different file bytes. The IV is 16 bytes, one AES block.
                aes.GenerateIV();

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // Create a memory stream to hold IV + ciphertext
                    using (var ms = new MemoryStream())
                    {
                        // Write the IV to the front of the stream
                        ms.Write(aes.IV, 0, aes.IV.Length);

                        // Encrypt the plain text
                        using (
                            var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write)
                        )
                        using (var writer = new StreamWriter(cs, Encoding.UTF8))
                        {
                            // Disposing the writer and the CryptoStream flushes the final padded
                            // block. The ToArray call below must come after this using block, or
                            // the last block would be missing. MemoryStream.ToArray still works
                            // after the CryptoStream has closed the stream.
                            writer.Write(plainText);
                        }

                        // Now we compute the HMAC over everything in the memory stream (IV + ciphertext)
                        // so that the HMAC covers the exact bytes we are about to store.
                        byte[] dataWithoutHmac = ms.ToArray();

                        // The HMAC covers the IV as well as the ciphertext, so changing the IV is
                        // also detected.
                        byte[] hash;
                        using (var hmac = new HMACSHA256(hmacKey))
                        {
                            hash = hmac.ComputeHash(dataWithoutHmac);
                        }

                        // Finally, write the encrypted data + HMAC to disk
                        // Resulting file content: IV + ciphertext + HMAC(32 bytes)
                        using (var fs = new FileStream(_DataFilePath, FileMode.Create, FileAccess.Write))
                        {
                            // FileMode.Create truncates any earlier file. The write order must
                            // match the reader, which takes the last 32 bytes as the hash.
                            fs.Write(dataWithoutHmac, 0, dataWithoutHmac.Length);
                            fs.Write(hash, 0, hash.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads and decrypts the EULA acceptance text from the data file.
        /// The file must exist and the HMAC must validate.
        /// </summary>
        /// <returns>The decrypted text, or null if not found or invalid.</returns>
        public static string ReadEncryptedAcceptance()
        {
            // With no data file, no key is loaded and null is returned, which UserAcceptedEULA
            // treats as not accepted.
            if (!File.Exists(_DataFilePath))
                return null;

            byte[] aesKey = LoadKey();
            byte[] hmacKey = LoadHMACKey();

            // Read the entire file to validate HMAC and then decrypt
            byte[] allData = File.ReadAllBytes(_DataFilePath);

            // The file must at least contain a 32-byte HMAC at the end
            // plus at least a 16-byte IV in the front, so 48 is the absolute minimum.
            if (allData.Length < 48)
                return null;

            // For an 80-byte file, cipherDataLen is 48 (a 16-byte IV plus 32 bytes of ciphertext),
            // and the hash is bytes 48 to 79.
            const int hmacLen = 32;
            int cipherDataLen = allData.Length - hmacLen;

            // Splitting the data array so that we can access the file data indep.
            byte[] encryptedData = new byte[cipherDataLen];
            // This length must equal the HMACSHA256 output, or FixedTimeEquals fails on the length
            // test and the file always reads as invalid.
            byte[] fileHash = new byte[hmacLen];

            Array.Copy(allData, 0, encryptedData, 0, cipherDataLen);
            Array.Copy(allData, cipherDataLen, fileHash, 0, hmacLen);

            // Now verify the HMAC over the encrypted data + IV
            using (var hmac = new HMACSHA256(hmacKey))
            {
                byte[] computedHash = hmac.ComputeHash(encryptedData);
                // The check runs before any decryption, so altered bytes are never decrypted.
                if (!FixedTimeEquals(fileHash, computedHash))
                {
                    // If the hash doesn't match, we assume tampering or the file is invalid.
                    return null;
                }
            }

            // Splitting the data array again so that we can access the IV + ciphertext from within the encryptedData array
            byte[] iv = new byte[16];
            // The first 16 bytes of the authenticated part are the IV, written there by
            // SaveEncryptedAcceptance.
            Array.Copy(encryptedData, 0, iv, 0, iv.Length);

            // Now decrypt the 'encryptedData-cipherData' using AES (which includes the IV at the start)
            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A memory stream for the ciphertext part only, not the IV or the HMAC
                    using (
                        var msCipher = new MemoryStream(encryptedData, iv.Length, encryptedData.Length - iv.Length)
                    )
                    using (
                        var cs = new CryptoStream(msCipher, decryptor, CryptoStreamMode.Read)
                    )
                    using (var reader = new StreamReader(cs, Encoding.UTF8))
                    {
                        // A ciphertext whose length is not a multiple of 16, or which has bad
                        // padding, throws CryptographicException here. It is not caught in this
                        // method.
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Loads the AES key used for encryption/decryption.
        /// </summary>
        /// <returns>The decrypted AES key.</returns>
        private static byte[] LoadKey() => CrossPlatformKeyProtector.LoadProtectedKey(_KeyFilePath);

        /// <summary>
        /// Loads the HMAC key used for integrity checks.
        /// </summary>
        /// <returns>The decrypted HMAC key.</returns>
        private static byte[] LoadHMACKey() =>
            CrossPlatformKeyProtector.LoadProtectedKey(_HMACKeyFilePath);

        /// <summary>
        /// Generates a sequence of random bytes.
        /// </summary>
        /// <param name="length">Number of random bytes to generate.</param>
        /// <returns>Byte array of random values.</returns>
        private static byte[] GenerateRandomBytes(int length)
        {
            // Uses the cryptographic generator, since these bytes become keys.
            byte[] data = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return data;
        }

        /// <summary>
        /// Compares two byte arrays in fixed time to avoid timing attacks.
        /// </summary>
        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // Only the lengths can end the comparison early, and both arrays here are 32 bytes.
            if (a.Length != b.Length)
                return false;

            int result = 0;
            for (int i = 0; i < a.Length; i++)
            {
                // Differences are OR-ed together with no early exit, so the time taken does not
                // depend on where the first mismatch is.
                result |= a[i] ^ b[i];
            }
            return (result == 0);
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Fetch the EULA text from the HIVE-EndUserLicenseAgreement_DATE.txt file, which is a text resource embedded within the project.
        /// It is decoded by the CustomControls.DecodeEmbeddedText method.
        /// A Dialog that is a pop-up window is created to display the EULA text and two buttons for the user to accept or decline.
        /// </summary>
        /// <returns>A bool value that is true if the user accepts the EULA and false if the user rejects the EULA.</returns>
        internal static bool ShowEULADialog()
        {
            // Use the EtoFormsUI utility class for creating Eto Forms UI elements
            EtoFormsUI etoFormsUIUtility = new EtoFormsUI();

            // All layout sizes below derive from these values.
            int eulaFormWidth = 500;
            int eulaFormHeight = 600;
            // 0.9 × 600 = 540. The form is 600 high, and the bottom 60 stays transparent because
            // the background below is transparent and has no border.
            int formDisplayAreaHeight = (int)((9.0 / 10.0) * eulaFormHeight);
            float formDisplayAreaRoundedCorners = 5f;
            int eulaRowsBufferZone = 15;
            int HIVEIconBufferZone = 57;

            // Fade colour for the background gradient.
            Color fadeColor = Color.FromArgb(148, 210, 189, 255);

            // ShowModal returns this dialog's Result. Every close path except ACCEPT sets it to
            // false, and a close by any other route leaves the default of false.
            Dialog<bool> eulaForm = new Dialog<bool>();

            // Set the dialog window title and size
            eulaForm.Title = "EULA";
            eulaForm.Padding = new Eto.Drawing.Padding(0);
            eulaForm.Size = new Size((int)eulaFormWidth, (int)eulaFormHeight);
            eulaForm.Resizable = false;
            eulaForm.MovableByWindowBackground = true;
            eulaForm.BackgroundColor = Eto.Drawing.Colors.Transparent;
            eulaForm.WindowStyle = WindowStyle.None;
            eulaForm.Topmost = true;
            eulaForm.ShowInTaskbar = true;

            // Center the dialog on the screen
            eulaForm.Location = new Eto.Drawing.Point(
                (int)(Screen.PrimaryScreen.WorkingArea.Width / 2 - eulaFormWidth / 2),
                (int)(Screen.PrimaryScreen.WorkingArea.Height / 2 - eulaFormHeight / 2)
            );

            // Close the EULA form if the escape key is pressed
            eulaForm.KeyDown += (sender, e) =>
            {
                // Result is set before Close, because Close ends ShowModal and the value is read
                // at that point.
                if (e.IsKeyDown(Eto.Forms.Keys.Escape))
                {
                    eulaForm.Result = false;
                    eulaForm.Close();
                }
            };

            // Create the main panel with rounded top corners for a plugin-like display
            CustomPanel rhinoCommandPalleteArea = new CustomPanel(
                eulaFormWidth,
                formDisplayAreaHeight,
                formDisplayAreaRoundedCorners
            );

            // Create the subordinate panel with rounded top left corner for the HIVE-Icon
            CustomPanel logoPanel = new CustomPanel(
                HIVEIconBufferZone,
                formDisplayAreaHeight,
                0f
            )
            {
                _NWCornerRadius = formDisplayAreaRoundedCorners,
                _SWCornerRadius = formDisplayAreaRoundedCorners,
                _BorderThickness = 0f,
                _BackgroundColor = GraphicStandards._HIVEColors[0],
            };

            // Create the selectable text field area for the EULA text
            RichTextArea eulaTextArea = new RichTextArea
            {
                Text = CustomControls.DecodeEmbeddedText(
                    Resources.HIVE_EndUserLicenseAgreement_2025
                ),
                TextAlignment = Eto.Forms.TextAlignment.Left,
                TextColor = GraphicStandards._TextColorDark,
                Font = GraphicStandards._StandardFont,
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
                Height = (int)(formDisplayAreaHeight / 2),
                ReadOnly = true,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
            };

            // Create exit button for EULA window
            CustomButton exitButton = new CustomButton(
                15,
                15,
                "X",
                formDisplayAreaRoundedCorners
            )
            {
                _BackgroundColor = GraphicStandards._HIVEColors[6],
            };

            // Attach an event handler to the exit button using Eto's Click event
            exitButton.Click += (sender, e) =>
            {
                eulaForm.Result = false;
                eulaForm.Close();
            };

            // Create the main layout for the form
            PixelLayout eulaLayoutContainer = new PixelLayout
            {
                Width = eulaFormWidth,
                Height = formDisplayAreaHeight,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
            };

            // Adding the background panel
            eulaLayoutContainer.Add(rhinoCommandPalleteArea, 0, 0);

            // Adding the logo panel on the left side
            eulaLayoutContainer.Add(logoPanel, 0, 0);

            // Adding exit button to the form's top right corner
            eulaLayoutContainer.Add(
                exitButton,
                rhinoCommandPalleteArea.Width - exitButton.Width - eulaRowsBufferZone,
                eulaRowsBufferZone
            );

            // Set up the tableLayouts and customized buttons for the EULA form

            // Create the custom cancel and accept buttons for the EULA form
            CustomButton cancelButton = new CustomButton(
                150,
                35,
                "CANCEL",
                formDisplayAreaRoundedCorners
            )
            {
                _Font = GraphicStandards._BoldFont,
                _TextColor = GraphicStandards._TextColorLight,
                _BackgroundColor = GraphicStandards._HIVEColors[6],
            };

            // Only this button's handler sets Result to true.
            CustomButton acceptButton = new CustomButton(
                150,
                35,
                "ACCEPT",
                formDisplayAreaRoundedCorners
            )
            {
                _Font = GraphicStandards._BoldFont,
                _TextColor = GraphicStandards._TextColorLight,
                _BackgroundColor = GraphicStandards._HIVEColors[2],
            };

            // Attach an event handler to the cancel and accept buttons using Eto's Click event
            cancelButton.Click += (sender, e) =>
            {
                eulaForm.Result = false;
                eulaForm.Close();
            };

            acceptButton.Click += (sender, e) =>
            {
                eulaForm.Result = true;
                eulaForm.Close();
            };

            // Convert Icon into Eto.Bitmap
            Bitmap logoBitmap = CustomControls.ConvertToEtoBitmap(Resources.HIVELogo_Icon);

            // Create labels for the EULA form
            Label eulaHeaderLabel = etoFormsUIUtility.CreateEtoLabel(
                "H.I.V.E.",
                GraphicStandards._TitleFont,
                GraphicStandards._TextColorDark,
                Eto.Forms.TextAlignment.Left
            );
            Label eulaSubHeaderLabel = etoFormsUIUtility.CreateEtoLabel(
                "End-User License Agreement",
                GraphicStandards._TitleFont,
                GraphicStandards._TextColorDark,
                Eto.Forms.TextAlignment.Left
            );
            Label eulaSectionLabelStart = etoFormsUIUtility.CreateEtoLabel(
                "By clicking \"Accept\", you agree to our ",
                GraphicStandards._EtoItalicsFont,
                GraphicStandards._EtoTextColorGrey,
                Eto.Forms.TextAlignment.Left
            );
            Label eulaMessage = etoFormsUIUtility.CreateEtoLabel(
            "Thank you for downloading H.I.V.E.! Before getting started, please review and accept the terms of our end-user license agreement. You must accept the license agreement to use this plugin.",
                GraphicStandards._StandardFont,
                GraphicStandards._TextColorDark,
                Eto.Forms.TextAlignment.Left
            );
            // 500 − 57 − 1.5 × 15 = 420.5, truncated to 420. This is 7 wider than the 413 used for
            // the tables.
            eulaMessage.Width = (int)(
                eulaFormWidth - HIVEIconBufferZone - (3.0 / 2.0) * eulaRowsBufferZone
            );
            Label copyrightLabel = etoFormsUIUtility.CreateEtoLabel(
                "© 2025 by H.I.V.E.",
                GraphicStandards._StandardFont,
                GraphicStandards._EtoTextColorGrey,
                Eto.Forms.TextAlignment.Left
            );

            // Create a LinkButton for the EUL + Set the appearance
            LinkButton eulaSectionLink = new LinkButton
            {
                Text = "end-user license agreement",
                TextColor = GraphicStandards._EtoTextColorGrey,
                Font = GraphicStandards._EtoItalicsFont,
            };
            // Adding an event handler to open a URL when the button is clicked
            eulaSectionLink.Click += (sender, e) =>
            {
                LaunchEULAWebsite();
            };

            // Create the table layouts for the EULA form

            // TableLayout 1: Label/Text of EULA subheading
            var tableLayout1 = new TableLayout
            {
                Padding = 0,
                Spacing = new Size(0, 5),
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
            };

            tableLayout1.Rows.Add(
                new TableRow(new TableCell(eulaHeaderLabel) { ScaleWidth = true })
            );
            tableLayout1.Rows.Add(
                new TableRow(new TableCell(eulaSubHeaderLabel) { ScaleWidth = true })
            );
            tableLayout1.Rows.Add(new TableRow(new TableCell(eulaMessage) { ScaleWidth = true }));
            // This empty row takes the spare height, so the three labels stay packed at the top.
            tableLayout1.Rows.Add(new TableRow() { ScaleHeight = true });

            // TableLayout 2: Buttons
            var tableLayout2 = new TableLayout
            {
                Padding = 0,
                Spacing = new Size(10, 0),
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
            };

            tableLayout2.Rows.Add(
                new TableRow(
                    new TableCell(cancelButton) { ScaleWidth = true },
                    new TableCell(acceptButton) { ScaleWidth = true }
                )
            );
            // This empty row takes the spare height, so the buttons stay at the top of their
            // table.
            tableLayout2.Rows.Add(new TableRow() { ScaleHeight = true });

            // TableLayout 3: Label/Text of EULA section + Link
            var tableLayout3 = new TableLayout
            {
                Padding = 0,
                Spacing = new Size(0, 0),
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
            };

            // The trailing empty cell takes the spare width, so the label and the link stay
            // adjacent and left-aligned.
            tableLayout3.Rows.Add(
                new TableRow(
                    new TableCell(eulaSectionLabelStart),
                    new TableCell(eulaSectionLink),
                    new TableCell() { ScaleWidth = true }
                )
            );

            // TableLayout 4: EULA section text area
            var tableLayout4 = new TableLayout
            {
                Padding = new Eto.Drawing.Padding(0, 10),
                Spacing = new Size(0, 0),
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
            };

            tableLayout4.Rows.Add(new TableRow(new TableCell(eulaTextArea)));

            // TableLayout 5: Overall structure
            var tableLayout5 = new TableLayout
            {
                Padding = 0,
                Spacing = new Size(0, 5),
                Width = (int)(eulaFormWidth - HIVEIconBufferZone - 2 * eulaRowsBufferZone),
                Height = (int)(
                    formDisplayAreaHeight - 2 * eulaRowsBufferZone
                ),
            };

            tableLayout5.Rows.Add(new TableRow(new TableCell(tableLayout1)));
            // Only this row scales, so the EULA text area gets whatever is left of the 510 height
            // (540 − 2 × 15).
            tableLayout5.Rows.Add(
                new TableRow(new TableCell(tableLayout4)) { ScaleHeight = true }
            );
            tableLayout5.Rows.Add(new TableRow(new TableCell(tableLayout3)));
            tableLayout5.Rows.Add(new TableRow(new TableCell(tableLayout2)));
            tableLayout5.Rows.Add(new TableRow(new TableCell(copyrightLabel)));

            // Adding the icon to the left panel
            eulaLayoutContainer.Add(
                logoBitmap,
                (int)((logoPanel.Width - logoBitmap.Width) / 2),
                eulaRowsBufferZone
            );

            // Adding all of the custom buttons and labels to the main layout
            eulaLayoutContainer.Add(
                tableLayout5,
                eulaRowsBufferZone + HIVEIconBufferZone,
                eulaRowsBufferZone
            );

            // Set the content of the Eto.Form to the main panel that we have defined above
            eulaForm.Content = eulaLayoutContainer;

            // Show the dialog and wait for user input with the result being a boolean value true or false of acceptance or denial of the EULA
            bool eulaResult = eulaForm.ShowModal(RhinoEtoApp.MainWindow);

            // ShowModal blocks until the dialog closes, so this value is final.
            return eulaResult;
        }
        #endregion

        /// <summary>
        /// Any failure to start the browser is swallowed, so clicking the link never throws into
        /// the open dialog.
        /// </summary>
        private static void LaunchEULAWebsite()
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://plugin-site.example/eula") { UseShellExecute = true });
            }
            catch {  }

        }
    }
}
