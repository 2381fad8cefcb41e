/*
 * Builds a change note for a charging station. A reference station is kept in SourceStation, and
 * the public methods fill the NoteData in data with what differs, what is new or what should be
 * deleted, plus image attachments keyed by file name. Every public method that writes calls
 * createDataIfNotExisting first, so data is never null afterwards and sourceKey falls back to
 * "app". addFromModifiedStation diffs section by section through NoteHasChanged and two-way Except
 * checks. useBaseStationData instead copies the whole station as a new one, and markForDeletion
 * fills deletecs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Nortetec.Models.Station;
using Nortetec.Models.Note;
using Nortetec.Models.Generic;
using Newtonsoft.Json;
using Nortetec.Extensions;

namespace Nortetec.Models
{
	public class CsNote
	{
		public long nortetec_id { get; set; }
		public string contact { get; set; }
		public string remark { get; set; }
		public string sourceKey { get; set; }
		public string language { get; set; }

		public NoteData data { get; set; }
		/// <summary>
		/// Attachment content keyed by the generated image file name, the same name that is listed
		/// in data.images.created.
		/// </summary>
		public Dictionary<string, ImageData> _attachments { get; set; }

		/// <summary>
		/// Reference station that changes are measured against. It is not serialized, so it exists
		/// only while the note is being built.
		/// </summary>
		[JsonIgnore]
		public ChargingStation SourceStation { get; set; }

		/// <summary>
		/// Wraps the id in a stub station with only nortetec_id set, so SourceStation is never null
		/// on this path.
		/// </summary>
		public CsNote(long nortetec_id = 0, string contact = "", string remark = "") : this(new ChargingStation { nortetec_id = nortetec_id }, contact, remark) { }

		/// <summary>
		/// Takes sourceKey and nortetec_id from the station when one is given; with null they stay
		/// null and 0. The language is the two-letter code from Localize.GetCultureInfo.
		/// </summary>
		public CsNote(ChargingStation baseStation, string contact = "", string remark = "")
		{
			this.SourceStation = baseStation;
			if (this.SourceStation != null) {
				this.sourceKey = this.SourceStation.sourceKey;
				this.nortetec_id = this.SourceStation.nortetec_id;
			}
			this.contact = contact;
			this.remark = remark;
			this.language = Localize.GetCultureInfo ().TwoLetterISOLanguageName;
		}

		/// <summary>
		/// Returns true when at least one difference between SourceStation and modifiedStation was
		/// written to data. Each changed field or list counts one edit, so a changed city and
		/// street count two, while a changed URL list counts one. data is created and its id set
		/// even when the ids differ and false is returned.
		/// </summary>
		public bool addFromModifiedStation(ChargingStation modifiedStation)
		{
			this.createDataIfNotExisting();
			this.data.nortetec_id = this.nortetec_id;
			var edits = 0;

			// use nortetec_id from base station!
			if (modifiedStation.nortetec_id != this.SourceStation.nortetec_id) 
				return false;

			// COORDINATES
			var o_coordinates = this.SourceStation.coordinates;
			var m_coordinates = modifiedStation.coordinates;

			// Coordinates are reported only when both stations have them, and the whole pair is
			// replaced if either lat or lon differs.
			if (o_coordinates != null && m_coordinates != null) {
				if (o_coordinates.lat != m_coordinates.lat || o_coordinates.lon != m_coordinates.lon) {
					this.data.coordinates = new Coordinates {
						lat = m_coordinates.lat,
						lon = m_coordinates.lon
					};
					edits++;
				}
			}

			// ADDRESS
			var o_address = this.SourceStation.address;
			var m_address = modifiedStation.address;
			// Fields are compared one by one and only the changed ones are set, so data.address
			// may carry just a city with the other three fields null.
			if (o_address != null && m_address != null) {
				if (this.NoteHasChanged(o_address.city, m_address.city)) {
					if (this.data.address == null)
						this.data.address = new Address ();
					this.data.address.city = m_address.city;
					edits++;
				}
				if (this.NoteHasChanged(o_address.country, m_address.country)) {
					if (this.data.address == null)
						this.data.address = new Address ();
					this.data.address.country = m_address.country;
					edits++;
				}
				if (this.NoteHasChanged(o_address.street, m_address.street)) {
					if (this.data.address == null)
						this.data.address = new Address ();
					this.data.address.street = m_address.street;
					edits++;
				}
				if (this.NoteHasChanged(o_address.zip, m_address.zip)) {
					if (this.data.address == null)
						this.data.address = new Address ();
					this.data.address.zip = m_address.zip;
					edits++;
				}
			}

			// IS_ACTIVE
			var o_is_Active = this.SourceStation.is_Active;
			var m_is_Active = modifiedStation.is_Active;
			if (o_is_Active != null && m_is_Active != null) {
				// Only value and note are compared. validationDate is copied from the modified
				// station, but a change in it alone is not reported.
				if (	this.NoteHasChanged(o_is_Active.value, m_is_Active.value)
				     || this.NoteHasChanged(o_is_Active.note, m_is_Active.note)) {
					this.data.is_Active = new IsActive {
						value = m_is_Active.value,
						note = m_is_Active.note,
						validationDate = m_is_Active.validationDate
					};
					edits++;
				}
			}

			// NORTETEC-DATA
			var sourceOpen24h = this.SourceStation.nortetec_data?.open24h;
			// Only open24h is compared. The other NortetecData fields are never reported.
			var modifiedOpen24h = modifiedStation.nortetec_data?.open24h;
			// Either side may be null here. A null modified value counts as no change, so clearing
			// open24h is not reported.
			if (this.NoteHasChanged(sourceOpen24h, modifiedOpen24h)) {
				this.data.nortetec_data = new NortetecData { open24h = modifiedOpen24h };
				edits++;
			}

			// AUTHENTICATION_METHODS
			var m_authMethods = modifiedStation.authentications == null ? new List<string>() : modifiedStation.authentications;
			var authMethods = this.SourceStation.authentications == null ? new List<string>() : this.SourceStation.authentications;
			// Except is a one-way set difference, so the check runs both ways. Example: source
			// [A,B] against modified [B,A] gives no diff either way. Against modified [A,B,C] the
			// first pass is empty and the second gives [C], so the full modified list is stored.
			var authMethodsDiff = authMethods.Except(m_authMethods).ToList();
			if (authMethodsDiff.IsNullOrEmpty())
				authMethodsDiff = m_authMethods.Except(authMethods).ToList();
			if (!authMethodsDiff.IsNullOrEmpty()) {
				this.data.authentications = m_authMethods;
				edits++;
			}

			// DETAILS
			if (modifiedStation.details != null) {
				// A fresh Details is attached whenever the modified station has details, even if
				// no field below differs and no edit is counted.
				this.data.details = new Details();
				// The source side is the localized view, so edits are measured against the text
				// for the current language, not against the top-level fields.
				var sourceDetails = this.SourceStation.details?.GetLocalizedDetails();
				if (NoteHasChanged(sourceDetails?.opening, modifiedStation.details.opening)) {
					this.data.details.opening = modifiedStation.details.opening;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.locality, modifiedStation.details.locality)) {
					this.data.details.locality = modifiedStation.details.locality;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.notification, modifiedStation.details.notification)) {
					this.data.details.notification = modifiedStation.details.notification;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.parking, modifiedStation.details.parking)) {
					this.data.details.parking = modifiedStation.details.parking;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.eat, modifiedStation.details.eat)) {
					this.data.details.eat = modifiedStation.details.eat;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.sleep, modifiedStation.details.sleep)) {
					this.data.details.sleep = modifiedStation.details.sleep;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.costs, modifiedStation.details.costs)) {
					this.data.details.costs = modifiedStation.details.costs;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.interesting, modifiedStation.details.interesting)) {
					this.data.details.interesting = modifiedStation.details.interesting;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.notes, modifiedStation.details.notes)) {
					this.data.details.notes = modifiedStation.details.notes;
					edits++;
				}
				if (NoteHasChanged(sourceDetails?.name, modifiedStation.details.name)) {
					this.data.details.name = modifiedStation.details.name;
					edits++;
				}
			}

			// URLS
			var sourceUrls = this.SourceStation.urls == null ? new List<Url> () : this.SourceStation.urls;
			var modifiedUrls = modifiedStation.urls == null ? new List<Url> () : modifiedStation.urls;
			// Url equality is on value and type, so a reordered list with the same entries is not
			// a change. The phone and email sections below use the same two-way check.
			var urlDiff = sourceUrls.Except (modifiedUrls).ToList ();
			if (urlDiff.IsNullOrEmpty ())
				urlDiff = modifiedUrls.Except (sourceUrls).ToList ();
			if (!urlDiff.IsNullOrEmpty ()) {
				this.data.urls = modifiedUrls;
				edits++;
			}

			// PHONES
			var sourcePhones = this.SourceStation.phones == null ? new List<Phone> () : this.SourceStation.phones;
			var modifiedPhones = modifiedStation.phones == null ? new List<Phone> () : modifiedStation.phones;
			var phoneDiff = sourcePhones.Except (modifiedPhones).ToList ();
			if (phoneDiff.IsNullOrEmpty ())
				phoneDiff = modifiedPhones.Except (sourcePhones).ToList ();
			if (!phoneDiff.IsNullOrEmpty ()) {
				this.data.phones = modifiedPhones;
				edits++;
			}

			// EMAILS
			var sourceEmails = this.SourceStation.emails == null ? new List<Email> () : this.SourceStation.emails;
			var modifiedEmails = modifiedStation.emails == null ? new List<Email> () : modifiedStation.emails;
			var emailDiff = sourceEmails.Except (modifiedEmails).ToList ();
			if (emailDiff.IsNullOrEmpty ())
				emailDiff = modifiedEmails.Except (sourceEmails).ToList ();
			if (!emailDiff.IsNullOrEmpty ()) {
				this.data.emails = modifiedEmails;
				edits++;
			}

			// CONNECTORS
			var isConNoted = false;
			if (modifiedStation.connectors != null) {
				// When any connector on the modified station has isNew or isUpdate set, every
				// modified connector is sorted into created, changed or unchanged, so the note
				// carries the full list.
				var newOrUpdatedCons = modifiedStation.connectors.FindAll (c => c.isNew || c.isUpdate).ToList ();
				if (!newOrUpdatedCons.IsNullOrEmpty ()) {
					isConNoted = true;
					if (this.data.connectors == null) {
						this.data.connectors = new ConnectorContainer ();
					}
					foreach (var c in modifiedStation.connectors) {
						if (c.isNew) {
							if (this.data.connectors.created == null) {
								this.data.connectors.created = new List<Connector> ();
							}
							this.data.connectors.created.Add (c);
						} else if (c.isUpdate) {
							if (this.data.connectors.changed == null) {
								this.data.connectors.changed = new List<Connector> ();
							}
							this.data.connectors.changed.Add (c);
						} else {
							if (this.data.connectors.unchanged == null) {
								this.data.connectors.unchanged = new List<Connector>();
							}
							this.data.connectors.unchanged.Add (c);
						}
					}
					edits++;
				}
			}
			if (this.SourceStation.connectors != null && modifiedStation.connectors != null) {
				// Connector equality ignores id and compares plug client id, volts, amps, watts
				// and count, so a connector whose values changed also appears here as removed.
				var removedCons = this.SourceStation.connectors.Except (modifiedStation.connectors).ToList ();
				if (!removedCons.IsNullOrEmpty ()) {
					if (this.data.connectors == null) {
						this.data.connectors = new ConnectorContainer ();
					}
					if (this.data.connectors.removed == null) {
						this.data.connectors.removed = new List<Connector> ();
					}
					// Example: the source has id 3 at 22000 watts and the modified station has id
					// 3 at 11000 watts with isUpdate set. Except finds the old entry, but it is
					// skipped because its new form is already in changed.
					if (isConNoted) {
						foreach (var r in removedCons) {
							if (modifiedStation.connectors.Find (c => c.id == r.id && c.isUpdate) == null) {
								this.data.connectors.removed.Add (r);
							}
						}
					} else {
						// With no flagged connectors, the removals are listed and all remaining
						// modified connectors are added as unchanged, to show the complete set.
						this.data.connectors.removed.AddRange (removedCons);
						if (this.data.connectors.unchanged == null) {
							this.data.connectors.unchanged = new List<Connector> ();
						}
						this.data.connectors.unchanged.AddRange (modifiedStation.connectors);
					}
					edits++;
				}
			}

			// return if note contains edits
			if (edits != 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Fills data from every section of SourceStation and marks it as a new station with newcs,
		/// then always returns true. A station with id 0 gets the current time in milliseconds
		/// since the Unix epoch as its id.
		/// </summary>
		public bool useBaseStationData()
		{
			this.createDataIfNotExisting();
			if (this.SourceStation.nortetec_id == 0) {
				var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);            
				var timeSpan = (DateTime.Now.ToUniversalTime() - epoch);
				this.nortetec_id = (long)timeSpan.TotalMilliseconds;
			} else {
				this.nortetec_id = this.SourceStation.nortetec_id;
			}
			this.data.newcs = true;
			this.data.nortetec_id = this.nortetec_id;
			this.data.coordinates = this.SourceStation.coordinates;
			this.data.address = this.SourceStation.address;
			this.data.is_Active = this.SourceStation.is_Active;
			this.data.authentications = this.SourceStation.authentications;
			this.data.details = this.SourceStation.details;
			// data.details is the source station's own Details object, so the languages map set
			// here also appears on SourceStation.details. The entry for the note's language is a
			// shallow copy.
			if (this.data.details != null) {
				this.data.details.languages = new Dictionary<string, Details> ();
				this.data.details.languages.Add (this.language, this.SourceStation.details.Clone ());
			}
			this.data.urls = this.SourceStation.urls;
			this.data.phones = this.SourceStation.phones;
			this.data.emails = this.SourceStation.emails;
			this.data.nortetec_data = this.SourceStation.nortetec_data;
			if (this.SourceStation.connectors != null) {
				this.data.connectors = new ConnectorContainer ();
				foreach (var conn in this.SourceStation.connectors) {
					if (this.data.connectors.created == null) {
						this.data.connectors.created = new List<Connector> ();
					}
					this.data.connectors.created.Add (conn);
				}
			}
			return true;
		}

		/// <summary>
		/// Names the image from the station id and the current milliseconds, for example
		/// 42_&lt;ms&gt;.jpg for id 42. The name goes into data.images.created, and the content
		/// goes into _attachments with type image/jpeg.
		/// </summary>
		public void addImage(string image)
		{
			this.createDataIfNotExisting();
			if (this.data.images == null) {
				this.data.images = new ImageContainer();
			}
			if (this.data.images.created == null) {
				this.data.images.created = new List<string> ();
			}
			var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);            
			var timeSpan = (DateTime.Now.ToUniversalTime() - epoch);
			var imageName = this.nortetec_id.ToString () + "_" + ((long)timeSpan.TotalMilliseconds).ToString () + ".jpg";
			this.data.images.created.Add (imageName);
			if (this._attachments == null)
				this._attachments = new Dictionary<string, ImageData> ();
			this._attachments [imageName] = new ImageData(image, "image/jpeg");
		}

		/// <summary>
		/// Only lists the name in data.images.removed and leaves _attachments untouched.
		/// </summary>
		public void removeImage(string imageName)
		{
			this.createDataIfNotExisting();
			if (this.data.images == null) {
				this.data.images = new ImageContainer();
			}
			if (this.data.images.removed == null) {
				this.data.images.removed = new List<string>();
			}
			this.data.images.removed.Add(imageName);
		}

		/// <summary>
		/// Replaces any is_Active already in data without comparing it to the source station.
		/// </summary>
		public void addIsActive(IsActive isActive)
		{
			this.createDataIfNotExisting();
			this.data.nortetec_id = this.nortetec_id;
			this.data.is_Active = isActive;
		}

		/// <summary>
		/// An explicit csId wins over the note's own id, and with neither the method returns false.
		/// A non-empty rem replaces the remark. False also comes back when the remark ends up
		/// empty, although deletecs has already been written.
		/// </summary>
		public bool markForDeletion(long csId = 0, string rem = "")
		{
			this.createDataIfNotExisting();
			this.data.deletecs = new DeleteCs ();
			if (csId != 0) {
				this.data.deletecs.nortetec_id = csId;
				this.data.nortetec_id = csId;
			} else if (this.nortetec_id != 0) {
				this.data.deletecs.nortetec_id = this.nortetec_id;
				this.data.nortetec_id = this.nortetec_id;
			} else {
				return false;
			}
			if (rem.Length > 0)
				this.remark = rem;
			if (this.remark.Length == 0)
				return false;
			return true;
		}

		/// <summary>
		/// sourceKey defaults to "app" when no station supplied one.
		/// </summary>
		private void createDataIfNotExisting()
		{
			if (this.data == null) {
				this.data = new NoteData ();
			}
			if (this.sourceKey == null) {
				this.sourceKey = "app";
			}
		}

		/// <summary>
		/// Reports whether a modified value differs from the source. A null modified value means no
		/// change, so fields left out of an edit are never reported. Blank and whitespace-only
		/// strings count as empty: null against "  " is unchanged, "Main St" against "" is changed,
		/// and two non-blank strings count as changed only if they differ exactly.
		/// </summary>
		private bool NoteHasChanged(object sourceNote, object modifiedNote)
		{
			if (modifiedNote == null)
				return false;
			
			var type = modifiedNote.GetType();
			if (type == typeof(Int32)) {
				return (int)sourceNote != (int)modifiedNote;
			} else if (type == typeof(Double) || type == typeof(float) ) {
				return (double)sourceNote != (double)modifiedNote;
			} else if (type == typeof(string)) {
				var src = sourceNote as string;
				var mod = modifiedNote as string;
				if (String.IsNullOrWhiteSpace (src) && !String.IsNullOrWhiteSpace (mod )) {
					return true;
				} else if (!String.IsNullOrWhiteSpace (src) && String.IsNullOrWhiteSpace (mod)) {
					return true;
				} else if (!String.IsNullOrWhiteSpace (src) && !String.IsNullOrWhiteSpace (mod) && src != mod) {
					return true;
				}
			} else {
				// Other types are compared by value, so equal boxed values count as unchanged.
				return !Equals(sourceNote, modifiedNote);
			}
			return false;
		}
	}
}
