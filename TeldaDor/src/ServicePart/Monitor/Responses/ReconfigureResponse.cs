/*
 * Handles a monitor command that rewrites POS credentials for the service or GUI side and then
 * restarts the application. If the parameters carry a "hash", a separate thread fetches the
 * credentials through MonitorWwwRequestHelper and parses them as JSON. Otherwise they come inline,
 * either as one parameter set or as a "list" of sets. Every path ends in ConfigureModel, which
 * writes into the shared Config credential objects and saves them. Success and the restart follow
 * only when the whole request was valid.
 */
using System;
using System.Collections.Generic;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Monitor.StackTracer;
using TeldaDor.ServicePart.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	public class ReconfigureResponse : BaseMonitorResponse
	{
	    //ключи того, что может прислать сервер для конфигурации
		private const string KeyPosId = "posid";
		private const string KeyPosSecret = "possecret";
	    private const string KeyPublicKey = "publickey";
		private const string KeyType = "type";
	    //значения типов устройств
		private const string PosTypeService = "service";
		private const string PosTypeGui = "gui";

		public override void Execute()
		{
		    //мониторинг прислал чего?
		    if (Parameters.ContainsKey("hash"))
		    {
		        // If CheckParameters returns null, it has already sent the error.
		        var hash = CheckParameters("hash");
                if (hash != null)
                {
                    // The fetch runs on its own thread, so Execute returns at once and the reply,
                    // Success or Error, is sent later from that thread by RequestCredentials or
                    // ParseWwwResponse.
                    var thread = new System.Threading.Thread(() => RequestCredentials(hash));
                    thread.Start();
                }
                // Returning here keeps a hash request from also running the inline credential
                // path, even when other keys are present.
                return;
		    }
		    // A "list" key takes priority: when both "list" and inline keys are present, only the
		    // list is applied.
		    var success = Parameters.ContainsKey("list") ? ProcessMultiCommand(Parameters["list"]) : ProcessSingleCommand(Parameters);
		    if (success)
		    {
                Success(new Dictionary<string, object> { { "reconfigure", "ok" } });
                // The restart comes after Success so the reply is sent first; when validation
                // fails, the helpers have already reported Error and returned false, so no restart
                // happens.
                Restarter.RestartApp("Reconfigure");
            }
		}

		//обработка нескольких команд на  перенастройку
		private bool ProcessMultiCommand(object lst)
		{
			// The whole array is checked before anything is applied, so one non-object element
			// rejects the request with no credential written.
			if (!(lst is JArray))
			{
				Error(Errors.INVALID_PARAMS);
				return false;
			}
			var arr = (JArray)lst;
			foreach (var t in arr)
			{
				if (!(t is JObject))
				{
					Error(Errors.INVALID_PARAMS);
					return false;
				}
			}
			// Models are built in a separate pass for the same reason: a second element without
			// posid stops the request before the first one's credentials are saved.
			var models = new List<PosConfigModel>(arr.Count);
			foreach (var t in arr)
			{
				var singleConfigObj = (JObject)t;
				var singleConfigDict = singleConfigObj.ToObject<Dictionary<string, object>>();
				var singleConfigModel = CreateModel(singleConfigDict);
				if (singleConfigModel == null)
				{
					Error(Errors.INVALID_PARAMS);
					return false;
				}
				models.Add(singleConfigModel);
			}
			foreach (var model in models)
			{
				ConfigureModel(model);
			}
			return true;
		}

		//обработка команды на одну перенастройку
		private bool ProcessSingleCommand(IDictionary<string, object> p)
		{
			var singleConfigModel = CreateModel(p);
			if (singleConfigModel == null)
			{
				Error(Errors.INVALID_PARAMS);
				return false;
			}
			ConfigureModel(singleConfigModel);
		    return true;
		}

		//создание объекта настроек
		private PosConfigModel CreateModel(IDictionary<string, object> dict)
		{
			// posid goes through Convert.ToString, so a numeric value such as 42 is accepted as
			// "42"; the secret and public key are taken by a direct string cast.
			var model = new PosConfigModel
			{
                PosId = dict.ContainsKey(KeyPosId) ? Convert.ToString(dict[KeyPosId]) : null,
                PosSecret = dict.ContainsKey(KeyPosSecret) ? (string)dict[KeyPosSecret] : null,
                PosPublicKey = dict.ContainsKey(KeyPublicKey) ? (string)dict[KeyPublicKey] : null
			};
			// A model needs a posid and at least one of secret or public key; for example, posid
			// with only a public key passes, while posid alone returns null.
			if (string.IsNullOrEmpty(model.PosSecret) && string.IsNullOrEmpty(model.PosPublicKey))
				return null;
			if (string.IsNullOrEmpty(model.PosId))
			{
				return null;
			}
			//не передали - считаем, что на сервис
			model.Type = PosTypeService;
			if (dict.ContainsKey(KeyType))
			{
				// A null type value makes Equals throw, which is caught below and turns into a
				// rejected model.
				try
				{
					// An unrecognised type string keeps the default "service" instead of rejecting
					// the model.
					if (dict[KeyType].Equals(PosTypeService) || dict[KeyType].Equals(PosTypeGui))
						model.Type = (string)dict[KeyType];
				}
				catch (Exception ex)
				{
					Log.Error("ReconfigureResponse", "execute: " + ex);
					return null;
				}
			}
			return model;
		}

		//применение настроек
		private void ConfigureModel(PosConfigModel model)
		{
			// IsService is true only for the exact "service" type; any other type targets the GUI
			// credentials.
			var creds = model.IsService
				? Config.ServiceCredentials
				: Config.GuiCredentials;
			creds.SetPosId(model.PosId);
			creds.SetPosSecretKey(model.PosSecret);
		    // The public key is assigned even when null.
		    creds.PosPublicKey = model.PosPublicKey;
			// Save is called once per model, so in a list each side is persisted as it is
			// processed.
			creds.Save();
			Log.Info("ReconfigureResponse", "Saved posid " + model.PosId + " for " + (model.IsService ? PosTypeService : PosTypeGui));
		}

		//запрос credentials их облака
		private void RequestCredentials(string hash)
		{
			string response;
			try
			{
				response = MonitorWwwRequestHelper.RequestCredentials(hash);
			}
			catch (Exception ex)
			{
				// A failed request is reported to the monitor from this background thread, and no
				// restart follows.
				Error(Errors.INTERNAL_ERROR, ExceptionMessageBuilder.Build(ex));
				return;
			}
			ParseWwwResponse(response);
		}

		//парсинг ответа и применение настроек
		private void ParseWwwResponse(string str)
		{
			WwwResponse parsed;
			try
			{
				parsed = JsonConvert.DeserializeObject<WwwResponse>(str);
			}
			catch (Exception ex)
			{
				Log.Error(this, "Failed to deserialize response: " + ex.Message + " for " + str);
				Error(Errors.INTERNAL_ERROR, ExceptionMessageBuilder.Build(ex));
				return;
			}
			// Input that deserializes to nothing, such as the JSON literal null, is reported as an
			// error instead of being read.
			if (parsed == null)
			{
				Error(Errors.INTERNAL_ERROR, "Failed to parse response");
				return;
			}
			var shouldRestart = false;
			// Each side is applied only when its posid and at least one secret or key are present,
			// the same rule CreateModel keeps; one response may update either side or both.
			if (parsed.KkmPosId != null && (parsed.KkmPosSecret != null || parsed.KkmPublicKey != null))
			{
				ConfigureModel(new PosConfigModel
				{
					PosId = parsed.KkmPosId,
					PosSecret = parsed.KkmPosSecret,
					PosPublicKey = parsed.KkmPublicKey,
					Type = PosTypeService
				});
				shouldRestart = true;
			}
			if (parsed.KioskPosId != null && (parsed.KioskPosSecret != null || parsed.KioskPublicKey != null))
			{
				ConfigureModel(new PosConfigModel
				{
					PosId = parsed.KioskPosId,
					PosSecret = parsed.KioskPosSecret,
					PosPublicKey = parsed.KioskPublicKey,
					Type = PosTypeGui
				});
				shouldRestart = true;
			}
			// The restart happens only when at least one side changed; a response with neither
			// complete set is an error and leaves the configuration as it was.
			if (shouldRestart)
			{
				Success(new Dictionary<string, object> { { "reconfigure", "ok" } });
				Restarter.RestartApp("Reconfigure");
			}
			else
			{
                Error(Errors.INTERNAL_ERROR, "Nothing to change");
			}
		}

		/// <summary>
		/// Type has a private getter, so code outside reads the target only through IsService.
		/// </summary>
		private class PosConfigModel
		{
			public string PosId { get; set; }
			public string PosSecret { get; set; }
            public string PosPublicKey { get; set; }
			public string Type { private get; set; }
			public bool IsService
			{
				get
				{
					return PosTypeService.Equals(Type);
				}
			}
		}

		/// <summary>
		/// The JSON names map the remote reply; kkm fields feed the service credentials and kiosk
		/// fields feed the GUI credentials.
		/// </summary>
		private class WwwResponse
		{
			[JsonProperty("kkmposid")]
			public string KkmPosId;
			[JsonProperty("kkmsecret")]
			public string KkmPosSecret;
            [JsonProperty("kkmpublickey")]
            public string KkmPublicKey;
			[JsonProperty("kioskposid")]
			public string KioskPosId;
			[JsonProperty("kiosksecret")]
			public string KioskPosSecret;
            [JsonProperty("kioskpublickey")]
            public string KioskPublicKey;
		}
	}
}
