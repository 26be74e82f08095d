using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using Arcane.Engine.Data;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Sessions;
using Oblivion.Collections;

namespace Arcane.Engine.Game.Characters
{
	/// <summary>
	/// Generic base for the single character manager. Loaded characters are cached by ID and by
	/// name so that a database row maps to one shared object. Every cache, connection and
	/// handler-list change is done under ThreadLocker.
	/// </summary>
	public abstract class CharacterManagerBase<pCharacterType, pClientType, pSessionType> : iCharacterManager
	where pCharacterType : iCharacter<pCharacterType, pClientType, pSessionType>, new()
	where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType>
	where pSessionType : iSession<pSessionType>
	{
		#region Events

		/// <summary>
		/// Occurs when a character is created.
		/// </summary>
		public event EventHandler<CharacterEventArgs<pCharacterType>> OnCharacterCreated;
		/// <summary>
		/// Handlers added through the non-generic interface go into their own list rather than the
		/// generic event. Both are raised, generic first.
		/// </summary>
		event EventHandler<CharacterEventArgs> iCharacterManager.OnCharacterCreated
		{
			add
			{
				lock (ThreadLocker)
				{
					OnCharacterCreatedHandler.Add(value);
				}
			}
			remove
			{
				lock (ThreadLocker)
				{
					OnCharacterCreatedHandler.Remove(value);
				}
			}
		}

		/// <summary>
		/// Occurs when a character has been loaded.
		/// </summary>
		public event EventHandler<CharacterEventArgs<pCharacterType>> OnCharacterLoaded;
		event EventHandler<CharacterEventArgs> iCharacterManager.OnCharacterLoaded
		{
			add
			{
				lock (ThreadLocker)
				{
					OnCharacterLoadedHandler.Add(value);
				}
			}
			remove
			{
				lock (ThreadLocker)
				{
					OnCharacterLoadedHandler.Remove(value);
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the primary instance of <see cref="CharacterManagerBase{pCharacterType, pClientType, pSessionType}"/>.
		/// </summary>
		internal static CharacterManagerBase<pCharacterType, pClientType, pSessionType> InternalInstance { get; private set; }

		/// <summary>
		/// The registered create events.
		/// </summary>
		private SecureCollection<EventHandler<CharacterEventArgs>> OnCharacterCreatedHandler;

		/// <summary>
		/// The registered loaded events.
		/// </summary>
		private SecureCollection<EventHandler<CharacterEventArgs>> OnCharacterLoadedHandler;

		/// <summary>
		/// All loaded characters by their ID.
		/// </summary>
		private ConcurrentDictionary<int, pCharacterType> CharactersByID;

		/// <summary>
		/// All loaded characters by their names.
		/// </summary>
		private ConcurrentDictionary<string, pCharacterType> CharactersByName;

		/// <summary>
		/// Gets the SQL Connection to the character database.
		/// </summary>
		protected SqlConnection SQLCon
		{
			get
			{
				lock (ThreadLocker)
				{
					// Fetch a new connection if needed.
					DatabaseManager.CheckConnection(DatabaseType.Game, ref _SQLCon);

					// Return the connection.
					return _SQLCon;
				}
			}
		}

		/// <summary>
		/// The SQL connection for the character database.
		/// </summary>
		private SqlConnection _SQLCon;

		/// <summary>
		/// The locker object used for thread safety.
		/// </summary>
		protected object ThreadLocker { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CharacterManagerBase{pCharacterType, pClientType, pSessionType}"/> class.
		/// </summary>
		protected CharacterManagerBase()
		{
			// Make sure only one primary instance exists.
			if (InternalInstance != null) throw new InvalidOperationException("Can only load one instance of this class.");
			// The lock is made first, so the instance is never published without it.
			ThreadLocker = new object();
			// Set before the remaining fields are built, so a constructor that throws below still
			// blocks any second instance.
			InternalInstance = this;

			// Initialize our objects.
			OnCharacterCreatedHandler = new SecureCollection<EventHandler<CharacterEventArgs>>();
			OnCharacterLoadedHandler = new SecureCollection<EventHandler<CharacterEventArgs>>();
			CharactersByID = new ConcurrentDictionary<int, pCharacterType>();
			CharactersByName = new ConcurrentDictionary<string, pCharacterType>();
			// Opens a live connection at construction. DatabaseManager.Initialize must already
			// have filled the connection strings, or the lookup throws.
			_SQLCon = DatabaseManager.GetConnection(DatabaseType.Game);
		}
		
		#endregion

		#region Creation

		/// <summary>
		/// Creates a new <see cref="iCharacter"/>.
		/// </summary>
		/// <param name="Account">The <see cref="iAccount"/> creating the character.</param>
		/// <param name="Name">The name of the character.</param>
		/// <param name="Slot">The slot of the character.</param>
		/// <param name="Class">The <see cref="ClassInfo"/> of the character.</param>
		/// <param name="IsMale">Whether or not the character is maile</param>
		/// <param name="Hair">The <see cref="HairInfo"/> selected for the character.</param>
		/// <param name="HairColor">The <see cref="HairColorInfo"/> selected for the character.</param>
		/// <param name="Face">The <see cref="FaceInfo"/> selected for the character.</param>
		/// <param name="Character">The <see cref="iCharacter"/> object created, null if the method fails.</param>
		/// <param name="Error">The error if it occures.</param>
		public bool CreateCharacter(iAccount Account, string Name, byte Slot, ClassInfo Class, bool IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face, out pCharacterType Character, out CharacterCreationError Error)
		{
			// Initialize output variables.
			Character = default(pCharacterType);
			// Any early return that does not set Error reports it as FailedToCreate.
			Error = CharacterCreationError.FailedToCreate;

			try
			{
				ClassParam CP;
				// Starting stats come from the level 1 class parameters. A class without them
				// cannot create characters.
				if (!Class.Params.TryGetValue(1, out CP))
				{
					EngineLog.Write(EngineLogType.Warnings, "Failed to create character: Can't find class param for level 1 (Class ID: {0})", Class.ID);
					return false;
				}

				// Calculate HP.
				uint HP = Class.DefaultCharacterInfo.HP + (CP.End * 5u);

				// Calculate SP.
				uint SP = Class.DefaultCharacterInfo.SP + (CP.Spr * 2u);

				// Lock held across the insert and the caching, so two creations cannot interleave
				// on the shared connection.
				lock (ThreadLocker)
				{
					// Update connection.
					DatabaseManager.CheckConnection(DatabaseType.Game, ref _SQLCon);

					// Create the character.
					using (SqlCommand Command = _SQLCon.CreateCommand())
					{
						Command.CommandType = System.Data.CommandType.StoredProcedure;
						Command.CommandText = "dbo.Character_Insert";
						Command.Parameters.Add(new SqlParameter("@pAccountID", Account.ID));
						Command.Parameters.Add(new SqlParameter("@pName", Name));
						Command.Parameters.Add(new SqlParameter("@pSlot", Slot));
						Command.Parameters.Add(new SqlParameter("@pMap", Class.DefaultCharacterInfo.StartMap.Index));
						Command.Parameters.Add(new SqlParameter("@pPositionX", (int)Class.DefaultCharacterInfo.StartPosition.X));
						Command.Parameters.Add(new SqlParameter("@pPositionY", (int)Class.DefaultCharacterInfo.StartPosition.Y));
						Command.Parameters.Add(new SqlParameter("@pClass", Class.ID));
						Command.Parameters.Add(new SqlParameter("@pHP", (int)HP));
						Command.Parameters.Add(new SqlParameter("@pSP", (int)SP));
						Command.Parameters.Add(new SqlParameter("@pHPStones", (short)Class.DefaultCharacterInfo.HPStones));
						Command.Parameters.Add(new SqlParameter("@pSPStones", (short)Class.DefaultCharacterInfo.SPStones));
						Command.Parameters.Add(new SqlParameter("@pMoney", (long)Class.DefaultCharacterInfo.Money));
						Command.Parameters.Add(new SqlParameter("@pIsMale", IsMale));
						Command.Parameters.Add(new SqlParameter("@pHair", Hair.ID));
						Command.Parameters.Add(new SqlParameter("@pHairColor", HairColor.ID));
						Command.Parameters.Add(new SqlParameter("@pFace", Face.ID));

						// Set the binary settings to an empty byte[] for the character to fetch.
						Command.Parameters.Add(new SqlParameter("@pBinarySettings", new byte[CharacterBinarySettings.BinarySettingsLength]));

						// Add output parameter.
						SqlParameter OutputID = Command.Parameters.Add(new SqlParameter("@pID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });

						// Execute.
						switch ((int)Command.ExecuteScalar())
						{
							// Successfully created character.
							case 0:

								// Get the created ID.
								int ID = (int)OutputID.Value;

								// Create a new character object.
								if (!CreateCharacterObject(ID, Account, Name, Slot, Class, IsMale, Hair, HairColor, Face, HP, SP, out Character))
									return false;

								// Successfully created the character.
								InvokeOnCharacterCreated(Character);

								// Finalize load.
								FinalizeCharacterLoad(Character);

								return true;

							// The character name is already in use.
							case -1:
								Error = CharacterCreationError.NameInUse;
								return false;

							// Unknown error
							case -4:
							// -4 and any unlisted return code share the generic failure. A non-int
							// scalar throws in the cast and is caught below.
							default:
								Error = CharacterCreationError.FailedToCreate;
								return false;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged, not rethrown. Callers only see false and Error, which
				// stays FailedToCreate.
				EngineLog.Write(e, "Error creating character:");
				return false;
			}
		}
		/// <summary>
		/// Interface adapter that forwards to the generic overload and widens the character to
		/// iCharacter.
		/// </summary>
		bool iCharacterManager.CreateCharacter(iAccount Account, string Name, byte Slot, ClassInfo Class, bool IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face, out iCharacter Character, out CharacterCreationError Error)
		{
			// Attempt to create the character.
			pCharacterType CreatedCharacter;
			bool Success = CreateCharacter(Account, Name, Slot, Class, IsMale, Hair, HairColor, Face, out CreatedCharacter, out Error);

			// Set output.
			Character = CreatedCharacter;

			// Return result.
			return Success;
		}

		/// <summary>
		/// Creates the <see cref="iCharacter"/> object.
		/// </summary>
		/// <param name="ID">The ID of the <see cref="iCharacter"/>.</param>
		/// <param name="Account">The <see cref="iAccount"/> the <see cref="iCharacter"/> was created with.</param>
		/// <param name="Name">The name of the character.</param>
		/// <param name="Slot">The slot the character is in.</param>
		/// <param name="Class">The <see cref="ClassInfo"/> of the character.</param>
		/// <param name="IsMale">True if the character is male.</param>
		/// <param name="Hair">The <see cref="HairInfo"/> of the character.</param>
		/// <param name="HairColor">The <see cref="HairColorInfo"/> of the character.</param>
		/// <param name="Face">The <see cref="FaceInfo"/> of the character.</param>
		/// <param name="HP">The HP of the character.</param>
		/// <param name="SP">The SP of the character.</param>
		/// <param name="Character">The created Character.</param>
		/// <returns>True on success.</returns>
		protected abstract bool CreateCharacterObject(int ID, iAccount Account, string Name, byte Slot, ClassInfo Class, bool IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face, uint HP, uint SP, out pCharacterType Character);

		#endregion

		#region Loading

		/// <summary>
		/// Loads a character from a sql data reader.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="Character"></param>
		internal bool GetCharacterFromSQLDataReader(SqlDataReader reader, out pCharacterType Character)
		{
			// Initialize output.
			Character = default(pCharacterType);

			// Column 0 of the reader is taken as the character ID. Any query feeding this method
			// must select ID first.
			try
			{
				// A cache hit returns the cached object without refreshing it from the reader row.
				lock (ThreadLocker)
				{
					// If the character is already loaded, store it.
					if (CharactersByID.TryGetValue(reader.GetInt32(0), out Character))
						return true;
					
					// Create a new character.
					Character = new pCharacterType();

					// Refresh from data reader.
					Character.RefreshFromSQLDataReader(reader);

					// Finalize loading.
					FinalizeCharacterLoad(Character);
				}

				// Successfully fetched.
				return true;
			}
			catch (Exception e)
			{
				EngineLog.Write(e, "Error loading character from sql data reader:");
				return false;
			}
		}

		/// <summary>
		/// Gets a character by their ID, will seek the character in the database if it isn't found.
		/// </summary>
		public bool GetCharacterByID(int ID, out pCharacterType Character, bool RefreshCharacter = false)
		{
			// A cache miss falls through to a database load, which also adds the result to the
			// cache.
			lock (ThreadLocker)
			{
				// Check if the character is already loaded.
				if (CharactersByID.TryGetValue(ID, out Character))
				{
					// If RefreshCharacter is true, re-fetch the data from the database.
					if (RefreshCharacter)
					{
						// A refresh that fails or finds no row is only logged, and the cached
						// object is still returned as success.
						this.RefreshCharacter(Character);
					}

					return true;
				}

				// Return the character, if we could have fetched it.
				return LoadCharacterFromDatabase("ID = @pID", out Character, new SqlParameter("@pID", ID));
			}
		}
		/// <summary>
		/// Interface adapter over the generic lookup by ID.
		/// </summary>
		bool iCharacterManager.GetCharacterByID(int ID, out iCharacter Character, bool RefreshCharacter)
		{
			// Attempt to get the character.
			pCharacterType TempCharacter;
			bool Success = GetCharacterByID(ID, out TempCharacter, RefreshCharacter);

			// Set output.
			Character = TempCharacter;

			// Return result.
			return Success;
		}

		/// <summary>
		/// Gets a character by their name, will seek the character in the database if it isn't found.
		/// </summary>
		public bool GetCharacterByName(string Name, out pCharacterType Character, bool RefreshCharacter = false)
		{
			// Name lookup uses the dictionary's default comparer, so matching is case-sensitive
			// even when the database collation is not.
			lock (ThreadLocker)
			{
				// Check if the character is already loaded.
				if (CharactersByName.TryGetValue(Name, out Character))
				{
					// If RefreshCharacter is true, re-fetch the data from the database.
					if (RefreshCharacter)
					{
						this.RefreshCharacter(Character);
					}

					return true;
				}

				// Return the character, if we could have fetched it.
				return LoadCharacterFromDatabase("Name = @pName", out Character, new SqlParameter("@pName", Name));
			}
		}
		/// <summary>
		/// Interface adapter over the generic lookup by name.
		/// </summary>
		bool iCharacterManager.GetCharacterByName(string Name, out iCharacter Character, bool RefreshCharacter)
		{
			// Attempt to get the character.
			pCharacterType TempCharacter;
			bool Success = GetCharacterByName(Name, out TempCharacter, RefreshCharacter);

			// Set output.
			Character = TempCharacter;

			// Return result.
			return Success;
		}

		/// <summary>
		/// Loads a character from the database.
		/// </summary>
		/// <param name="Where">The part after WHERE in the SELECT command</param>
		/// <param name="Character">The loaded <see cref="iCharacter"/>.</param>
		/// <param name="Parameters">The parameters to add to the SELECT command.</param>
		/// <returns></returns>
		private bool LoadCharacterFromDatabase(string Where, out pCharacterType Character, params SqlParameter[] Parameters)
		{
			// Initialize output.
			Character = default(pCharacterType);

			// The Where text is concatenated into the SQL, so only fixed clauses with parameters
			// must be passed. User text belongs in Parameters.
			try
			{
				lock (ThreadLocker)
				{
					// Fetch a new connection if needed.
					DatabaseManager.CheckConnection(DatabaseType.Game, ref _SQLCon);

					// Create a command to select the character data.
					using (SqlCommand Command = _SQLCon.CreateCommand())
					{
						// Setup command.
						Command.CommandText = "SELECT TOP 1 * FROM Characters WHERE " + Where;

						// Add parameters.
						Command.Parameters.AddRange(Parameters);

						// Execute.
						using (SqlDataReader Reader = Command.ExecuteReader())
						{
							// Could not be found.
							if (!Reader.Read())
								return false;

							// Return the fetched character.
							return GetCharacterFromSQLDataReader(Reader, out Character);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failure and "not found" both return false, so callers cannot tell them apart.
				EngineLog.Write(e, "Error loading character from database:");
				return false;
			}
		}

		/// <summary>
		/// Refreshes a character from the SQL database.
		/// </summary>
		/// <param name="Character"></param>
		private void RefreshCharacter(pCharacterType Character)
		{
			// A missing row leaves the object unchanged rather than removing it from the cache.
			try
			{
				lock (ThreadLocker)
				{
					// Fetch a new connection if needed.
					DatabaseManager.CheckConnection(DatabaseType.Game, ref _SQLCon);

					// Create a command to select the character data.
					using (SqlCommand Command = _SQLCon.CreateCommand())
					{
						// Setup command.
						Command.CommandText = "SELECT TOP 1 * FROM Characters WHERE ID = @pID";

						// Add parameters.
						Command.Parameters.Add(new SqlParameter("@pID", Character.ID));

						// Execute.
						using (SqlDataReader Reader = Command.ExecuteReader())
						{
							// Could not be found.
							if (!Reader.Read())
								return;

							// Update character.
							Character.RefreshFromSQLDataReader(Reader);
						}
					}
				}
			}
			catch (Exception e)
			{
				EngineLog.Write(e, "Error refreshing character:");
			}
		}

		/// <summary>
		/// Finalizes the character load.
		/// </summary>
		/// <param name="Character"></param>
		private void FinalizeCharacterLoad(pCharacterType Character)
		{
			// The character is only registered, subscribed and announced when both the ID and the
			// name insert succeed. If the name is taken, the ID entry stays and FinalizeLoad is
			// never called.
			lock (ThreadLocker)
			{
				// Add the character to cache.
				if (CharactersByID.TryAdd(Character.ID, Character))
				{
					// The name map gets only the first character with a given name. Later
					// duplicates stay reachable by ID only.
					if (CharactersByName.TryAdd(Character.Name, Character))
					{
						// Subscribe to character events.
						Character.OnNameChanged += On_Character_NameChanged;

						// Finalize character load.
						DatabaseManager.CheckConnection(DatabaseType.Game, ref _SQLCon);
						// FinalizeLoad receives the shared connection while the lock is held, so
						// it runs on the same connection as the other queries.
						Character.FinalizeLoad(_SQLCon);

						// Successfully loaded.
						InvokeOnCharacterLoaded(Character);
					}
				}
			}
		}

		/// <summary>
		/// Handles the character name change event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void On_Character_NameChanged(object sender, CharacterNameChangedEventArgs<pCharacterType> args)
		{
			// Re-keys the name cache. TryAdd does nothing if the new name is already mapped to
			// another character.
			lock (ThreadLocker)
			{
				pCharacterType temp;
				CharactersByName.TryRemove(args.OldName, out temp);
				CharactersByName.TryAdd(args.Character.Name, args.Character);
			}
		}

		/// <summary>
		/// Handles invoking OnCharacterCreated.
		/// </summary>
		/// <param name="Character"></param>
		private void InvokeOnCharacterCreated(pCharacterType Character)
		{
			// Create event arguments.
			if (OnCharacterCreated != null)
			{
				// Handlers run synchronously on the calling thread while ThreadLocker is held.
				CharacterEventArgs<pCharacterType> args = new CharacterEventArgs<pCharacterType>(Character);

				// Raise the event
				OnCharacterCreated(this, args);
			}

			// Create event arguments.
			CharacterEventArgs iCargs = new CharacterEventArgs(Character);
			// Interface handlers are raised after the generic event, in the order they were added.
			InvokeEvents(OnCharacterCreatedHandler, iCargs);
		}

		/// <summary>
		/// Handles invoking OnCharacterLoaded.
		/// </summary>
		/// <param name="Character"></param>
		private void InvokeOnCharacterLoaded(pCharacterType Character)
		{
			// Create event arguments.
			if (OnCharacterLoaded != null)
			{
				CharacterEventArgs<pCharacterType> args = new CharacterEventArgs<pCharacterType>(Character);

				// Raise the event
				OnCharacterLoaded(this, args);
			}

			// Create event arguments.
			CharacterEventArgs iCargs = new CharacterEventArgs(Character);
			InvokeEvents(OnCharacterLoadedHandler, iCargs);
		}

		/// <summary>
		/// Invokes event handlers securely.
		/// </summary>
		/// <param name="List"></param>
		/// <param name="args"></param>
		private void InvokeEvents(SecureCollection<EventHandler<CharacterEventArgs>> List, CharacterEventArgs args)
		{
			// Handlers run under ThreadLocker. A handler that blocks waiting on another thread
			// that needs this lock will deadlock.
			lock (ThreadLocker)
			{
				for (int i = 0; i < List.Count; i++)
				{
					List[i].Invoke(this, args);
				}
			}
		}

		#endregion

	}

	/// <summary>
	/// Provides data about a character not containing an object.
	/// </summary>
	public class CharacterNameChangedEventArgs : CharacterEventArgs
	{
		/// <summary>
		/// The character's old name.
		/// </summary>
		public string OldName { get; private set; }

		/// <summary>
		/// Carries the name the character had before the change, for callers that only know
		/// iCharacter.
		/// </summary>
		public CharacterNameChangedEventArgs(iCharacter Character, string OldName)
			: base(Character)
		{
			this.OldName = OldName;
		}

		/// <summary>
		/// Finalizer only clears a field. It has no effect on cleanup.
		/// </summary>
		~CharacterNameChangedEventArgs()
		{
			OldName = null;
		}
	}

	/// <summary>
	/// Provides data about a character.
	/// </summary>
	public class CharacterNameChangedEventArgs<pCharacterType> : CharacterNameChangedEventArgs
		where pCharacterType : iCharacter
	{

		/// <summary>
		/// The character this event belongs to.
		/// </summary>
		public pCharacterType Character { get; private set; }

		/// <summary>
		/// Typed variant that lets the manager re-key its name cache with the concrete character
		/// type.
		/// </summary>
		public CharacterNameChangedEventArgs(pCharacterType Character, string OldName)
			: base(Character, OldName)
		{
			this.Character = Character;
		}

		~CharacterNameChangedEventArgs()
		{
			Character = default(pCharacterType);
		}

	}

}
