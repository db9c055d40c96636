/*
 * Loads and saves the guest registration setup for the active venue through the guest API as
 * binary-serialized bytes. Construction downloads the setup and deserializes it through a binder
 * that accepts only the setup's own assembly types, simple values and generic collections. Saving
 * serializes the setup and uploads it. Both directions first check that the API host can be
 * reached, and they log failures instead of throwing.
 */
using Newtonsoft.Json;
using SBase;
using SPMS2CRS;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.Services.Description;

namespace BelraBex
{
    public class GuestRegistrationSetup
    {
        /// <summary>
        /// Stays null when the host cannot be reached, the download reports false, or
        /// deserialization throws.
        /// </summary>
        public SPMS2CRS.GuestRegistrationSetup RegistrationSetupInfo;
        GarletorVenueInfo mActiveVenue;

        public GuestRegistrationSetup()
        {
            RegistrationSetupInfo = null;
            // The active venue is read once here, and its VenueID selects which setup is
            // downloaded.
            mActiveVenue = GarletorCache.ActiveVenueFromDB;
            loadSetupInfo();
        }

        void loadSetupInfo()
        {
            try
            {
                if (!Utils.CanConnectToHost(GarletorCache.GuestAPI.Url)) return;
                byte[] bytes = null;
                if (GarletorCache.GuestAPI.DownloadGuestRegistrationSetupInfo(mActiveVenue.VenueID, out bytes))
                {
                    MemoryStream stream = new MemoryStream(bytes);
                    BinaryFormatter reader = new BinaryFormatter();
                    // The binder is consulted for each type name in the stream. An unresolvable or
                    // disallowed type throws, and the catch below turns that into a null setup and
                    // critical log entries.
                    reader.Binder = new SetupInfoBinder();
                    RegistrationSetupInfo = (SPMS2CRS.GuestRegistrationSetup) reader.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                RegistrationSetupInfo = null;
                Utils.WriteLog("Could not Download Guest Registration Setup Info !", Utils.LogType.Critical);
                Utils.WriteLog(ex, Utils.LogType.Critical);
            }
        }

        public static bool SaveSetupInfo(SPMS2CRS.GuestRegistrationSetup pRegistrationSetupInfo)
        {
            if (pRegistrationSetupInfo == null) return false;
            // A setup with no fields is refused before any network call.
            if (pRegistrationSetupInfo.Fields == null || pRegistrationSetupInfo.Fields.Count <= 0) return false;
            try
            {
                if (!Utils.CanConnectToHost(GarletorCache.GuestAPI.Url)) return false;
                MemoryStream stream = new MemoryStream();

                BinaryFormatter writer = new BinaryFormatter();

                writer.Serialize(stream, pRegistrationSetupInfo);
                stream.Close();
                // MemoryStream.ToArray still returns the written bytes after Close.
                byte[] bytes = stream.ToArray();

                if (!GarletorCache.GuestAPI.SaveGuestRegistrationSetupInfo(bytes))
                    return false;
            }
            catch (Exception ex)
            {
                pRegistrationSetupInfo = null;
                Utils.WriteLog("Could not Save Guest Registration Setup Info !", Utils.LogType.Critical);
                Utils.WriteLog(ex, Utils.LogType.Critical);
                return false;
            }
            return true;
        }

        // Only the setup types, generic collections and simple values may be read back
        sealed class SetupInfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type iType = Type.GetType(typeName + ", " + assemblyName, false);
                if (iType == null || !isAllowed(iType))
                    throw new SerializationException("Type not allowed in guest registration setup: " + typeName);
                return iType;
            }

            static bool isAllowed(Type pType)
            {
                // Arrays are judged by their element type, and generic types need every type
                // argument allowed. So List<string> passes, while Dictionary<string, object> fails
                // because object lies in System rather than System.Collections.Generic.
                if (pType.IsArray) return isAllowed(pType.GetElementType());
                if (pType.IsGenericType && !pType.GetGenericArguments().All(isAllowed)) return false;
                if (pType.Assembly == typeof(SPMS2CRS.GuestRegistrationSetup).Assembly) return true;
                if (pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType == typeof(decimal) ||
                    pType == typeof(DateTime) || pType == typeof(TimeSpan) || pType == typeof(Guid)) return true;
                if (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(Nullable<>)) return true;
                return pType.Namespace == "System.Collections.Generic";
            }
        }
    }
}
