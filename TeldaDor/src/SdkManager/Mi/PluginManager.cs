/*
 * Loads the extensions listed in the descriptor database, migrates their stored settings, then
 * creates and initializes each one, and starts or stops all of them together. Init must run before
 * Start and Stop, which otherwise find an empty list. Each descriptor is handled on its own: an
 * exception while resolving types, validating, migrating or creating an extension is logged and
 * skips only that descriptor.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TeldaDor.SdkManager.Mi.Context;
using TeldaDor.SdkManager.Mi.Migrations;
using TeldaDor.SdkManager.Mi.Models;
using VelsaRo.SDK.Mi.Descriptor;
using VelsaRo.SDK.Mi.PluginInterfaces;

using LiteDB;

using TeldaDor.Common;

namespace TeldaDor.SdkManager.Mi
{
	// Менеджер плагинов новой архитектуры 
	public class PluginManager
	{
		private static readonly object SyncRoot = new object();
		private static PluginManager _instance;

		private readonly CommonStructuresMigrationManager _commonStructuresMigrationManager;
        private readonly List<LoadedExtensionInfo> _extensions;
        private readonly object _extensionsLock = new object();

		public static PluginManager Instance
		{
			get
			{
				lock (SyncRoot)
				{
					return _instance ?? (_instance = new PluginManager());
				}
			}
		}

		public List<LoadedExtensionInfo> Extensions {
			get
			{
				lock ( _extensionsLock )
				{
					// A copy is returned, so callers, including Start and Stop, iterate without
					// holding the lock and cannot change the internal list.
					return new List<LoadedExtensionInfo>(_extensions);
				}
			}
		}

		public PluginManager()
		{
			_extensions = new List<LoadedExtensionInfo>();
			_commonStructuresMigrationManager = new CommonStructuresMigrationManager();
		}

		public void Init(DescriptorDao ddao)
		{
			lock ( _extensionsLock )
            {
				foreach (var descriptor in ddao.FindAll())
				{
					try
					{
						// An unresolved type name makes Type.GetType return null, so the
						// CreateInstance that follows throws and control lands in the catch.
						var extensionType = Type.GetType(descriptor.ExtensionTypeString);     // Тип основного класса
						var exportType = Type.GetType(descriptor.ExportInterfaceTypeString);  // Тип экспортного интерсфейса
						var exportInterface = (IExtensionExportInterface)Activator.CreateInstance(exportType);

                        var oldJson = ddao.FindByIdJson(descriptor.Id);
                        var migratedDescriptor = descriptor;

                        // Validation runs on the stored JSON before any migration, and a non-null
                        // message skips this descriptor.
                        var validationError = exportInterface.ValidateJsonDescriptor(oldJson);
                        if (validationError != null)
                            throw new InvalidDataException("Extension config is invalid:" + validationError);

                        // Если все распарсилось, выполняем миграцию
                        var commonStructMigratedJson = _commonStructuresMigrationManager.MigrateJsonDescriptorIfNeeded(descriptor, oldJson);
                        var newJson = exportInterface.MigrateJsonDescriptorIfNeeded(commonStructMigratedJson ?? oldJson);

                        // The extension's result takes precedence over the shared one. For
                        // example, a shared null with new JSON from the extension saves that JSON,
                        // while two nulls leave the stored descriptor untouched.
                        var migratedJson = newJson ?? commonStructMigratedJson;
                        
                        if (migratedJson != null)
                        {
                            // The JSON is mapped back to the descriptor's runtime type so that
                            // subclass fields survive, then written over the stored record.
                            migratedDescriptor = (BaseDescriptor)BsonMapper.Global.ToObject(descriptor.GetType(), JsonSerializer.Deserialize(migratedJson).AsDocument);
                            ddao.Update(migratedDescriptor);
                            
                            Log.Info(this, "Descriptor " + migratedDescriptor.Id + " has been migrated successefully");
                        }


						var extension = (BaseExtension)Activator.CreateInstance(extensionType, new MiContext(migratedDescriptor), migratedDescriptor);
						
						if (extension.Init())
							_extensions.Add(new LoadedExtensionInfo(extension, migratedDescriptor));
						else
							Log.Info(this, "Failed to initialize extension " + migratedDescriptor.ShortName + " with descriptor id " + migratedDescriptor.Id);
					}
					catch (Exception e)
					{
						Log.Error(this, "Can't load extension: " + e.Message);
					}
				}
            }
		}

		public void Start()
		{
			// The result of each Start is ignored here; LoadedExtensionInfo records it in
			// IsRunning.
			Extensions.ForEach(e => e.Start());
		}

		public void Stop()
		{
			Extensions.ForEach(e => e.Stop());
		}
	}
}
