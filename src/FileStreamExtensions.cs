/*
 * Writes a byte range to a FileStream and closes it, returning success as a bool instead of
 * throwing. If an IOException occurs, it checks for disk-full error codes, logs them, and disposes
 * the stream. Other exceptions are logged as critical.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;

public static class FileStreamExtensions
{
  private const long ERROR_HANDLE_DISK_FULL = 0x27;
  private const long ERROR_DISK_FULL = 0x70;
  
  public static bool TryWrite(this FileStream wfs, byte[] array, int offset, int count)
  {
    bool failed = false;
    
    try
    {
      wfs.Write(array, offset, count);
      wfs.Close();
    }
    catch (IOException ex)
    {
      failed = true;    
      
      // Masking with 0xFFFF keeps the low 16 bits of the HRESULT, which hold the Win32 error code
      // compared below.
      long result = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & 0xFFFF;

      if (result == ERROR_HANDLE_DISK_FULL || result == ERROR_DISK_FULL)
      {
        LogManager.Log(LogManager.LMLevel.CRITICAL, LogManager.LMContext.FILE_STREAM, "FileStream: device out of storage - cannot write: " + wfs.Name);
      }
      
      try
      {
        wfs.Dispose();
      }
      catch (IOException e)
      {
        Debug.LogError("FileStream::Dispose - exception while disposing:" + e.Message);
      }
    }
    catch (Exception ex)
    {
      failed = true;
      LogManager.Log(LogManager.LMLevel.CRITICAL, LogManager.LMContext.FILE_STREAM, "FileStream: Critical unhandled error writing: " + wfs.Name + " : " + ex.Message);
    }
    
    return !failed;
  }
}
