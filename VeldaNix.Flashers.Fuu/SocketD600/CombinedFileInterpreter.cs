/*
 * Turns a combined firmware file into lists of OTA commands. ProcessFile reads the whole file,
 * parses its leading header with FLASH_HEADER, and for each firmware part the header marks as
 * present, asks CommandsInterpreter to split that part's byte range into commands. The resulting
 * lists, presence flags, sizes and descriptions are only filled once ProcessFile has returned
 * true. Each Command holds the raw bytes of one command exactly as stored in the file, CRC
 * included, so it can be sent unchanged.
 */
using System;
using System.Collections.Generic;

namespace VeldaNix.Flashers.Fuu.SocketD600
{
    public class CombinedFileInterpreter
    {
        private string combinedFile = "";
        public List<Command> RL78Commands { get; set; }
        public List<Command> BGMCommands { get; set; }

        public bool HasRL78Firmware { get; set; }
        public bool HasBGMFirmware { get; set; }

        public long RL78PreparedSize { get; set; }
        public long BGMPreparedSize { get; set; }

        public string RL78Description { get; set; }
        public string BGMDescription { get; set; }

        public string LastError { get; set; }

        private byte[] combinedFileContent;
        private CommandsInterpreter commandsInterpreter;

        public FLASH_HEADER flashHeader { get; set; }

        public CombinedFileInterpreter(string combinedFile, CommandsInterpreter commandsInterpreter)
        {
            this.combinedFile = combinedFile;
            this.commandsInterpreter = commandsInterpreter;
        }

        /// <summary>
        /// Returns false with LastError set on the first failure. The RL78 part is processed before
        /// the BGM part, so an RL78 failure leaves BGMCommands unset.
        /// </summary>
        public bool ProcessFile()
        {
            LastError = "";

            // File.Exists returns false for a null or blank name, so such names are reported here
            // as missing.
            if (!System.IO.File.Exists(combinedFile))
            {
                LastError = "File does not exist";
                return false;
            }

            if (combinedFile.Trim().Equals(""))
            {
                LastError = "File is empty";
                return false;
            }

            try
            {
                combinedFileContent = System.IO.File.ReadAllBytes(combinedFile);
            }
            catch (Exception e)
            {
                LastError = "Error, can't read the combined file: " + e.Message;
                return false;
            }

            try
            {
                // FLASH_HEADER throws when the content is shorter than its 66-byte header; the
                // message becomes LastError.
                flashHeader = new FLASH_HEADER(combinedFileContent);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }

            HasRL78Firmware = flashHeader.HasRL78Firmware;
            HasBGMFirmware = flashHeader.HasBGMFirmware;

            RL78PreparedSize = flashHeader.RL78PreparedSize;
            BGMPreparedSize = flashHeader.BGMPreparedSize;
            
            // do something only if the file contains a RL78 firmware part
            if (HasRL78Firmware)
            {                
                // The RL78 part begins right after the header, at offset 66. Its length is the
                // prepared size read from the header.
                RL78Commands = commandsInterpreter.AnalyzeFile(combinedFileContent, flashHeader.RL78FirmwareStartingPosition, RL78PreparedSize);
                // An empty list covers both an empty file and an unknown opcode; in the latter
                // case the interpreter's LastError names the byte and its position.
                if (RL78Commands.Count == 0)
                {
                    LastError = "There should be a RL78 firmware but we can't find its commands " + commandsInterpreter.LastError;  
                    return false;
                }

                RL78Description = flashHeader.RL78Description;
            }

            // do something only if the file contains a BGM firmware part
            if (HasBGMFirmware)
            {
                // The BGM part starts after the RL78 part, at 66 plus the RL78 prepared size.
                BGMCommands = commandsInterpreter.AnalyzeFile(combinedFileContent, flashHeader.BGMFirmwareStartingPosition, BGMPreparedSize);
                if (BGMCommands.Count == 0)
                {
                    LastError = "There should be a BGM firmware but we can't find its commands " + commandsInterpreter.LastError;
                    return false;
                }

                BGMDescription = flashHeader.BGMDescription;
            }

            return true;
        }
    }

    public class Command
    {
        public byte[] Payload { get; set; }
    }

    /// <summary>
    /// This class is used to interpret a binary file, an analyze it to extract different commands
    /// </summary>
    public class CommandsInterpreter
    {
        // OTA command
        private const byte FLASH_SPI_GET_LAST_ADDR = 0;
        private const byte FLASH_SPI_READ_ID = 1;
        private const byte FLASH_SPI_ERASE_SECTOR = 2;
        private const byte FLASH_SPI_WRITE_PAGE = 3;
        private const byte FLASH_SPI_READ_PAGE = 4;
        private const byte FLASH_SPI_CHECK = 5;
        private const byte FLASH_SPI_EMPTY_PAGE = 6;

        public string LastError { get; set; }

        /// <summary>
        /// Bytes 4 to 259 are the 256 data bytes of a write-page command, after the opcode and
        /// three address bytes; the last two bytes are its CRC. Only the data is tested.
        /// </summary>
        private bool IsEmptyWriteCommand(byte[] command)
        {
            for (int counter = 4; counter < 260; counter++)
            {
                if (command[counter] != 0xFF)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks the buffer from startingPosition, reading an opcode and taking the fixed-length
        /// command it starts. For example, with startingPosition 66 and maxSize 269, an erase at 66
        /// moves i to 73 and a write at 73 moves it to 335, ending the loop with two commands.
        /// </summary>
        public List<Command> AnalyzeFile(byte[] fileContentBuffer, long startingPosition, long maxSize)
        {
            LastError = "";

            List<Command> commandList = new List<Command>();

            if (fileContentBuffer.Length == 0)
            {
                return commandList;
            }

            long i = startingPosition;

            bool addToList = false;

            // The loop ends on the first command that reaches or passes the end of the range;
            // commands are never split.
            while (i < startingPosition + maxSize)
            {
                Command c = new Command();
                addToList = true;

                byte command = fileContentBuffer[i];

                switch (command)
                {
                    case FLASH_SPI_ERASE_SECTOR:
                        c.Payload = new byte[7];
                        // command length is 7bytes
                        Array.Copy(fileContentBuffer, i, c.Payload, 0, 7);
                        i += 7;
                        break;

                    case FLASH_SPI_WRITE_PAGE:
                        c.Payload = new byte[262];
                        // command length is 262bytes
                        Array.Copy(fileContentBuffer, i, c.Payload, 0, 262);
                        // A write page whose data is all 0xFF is read and skipped, not sent, since
                        // the erase already leaves those bytes at 0xFF.
                        i += 262;
                        // check that the data is not just the empty FF bytes
                        if (IsEmptyWriteCommand(c.Payload))
                        {
                            // we don't add to the list because it's empty FFFFFFFF bytes
                            addToList = false;
                        }
                        break;

                    // Any opcode other than erase or write page discards every command found so
                    // far.
                    default:
                        LastError = "Error, unknow command: " + command + ", at posiiton: " + i;
                        return new List<Command>();
                }

                if (addToList)
                {
                    commandList.Add(c);
                }
            } // end while

            return commandList;
        }
    }
}
