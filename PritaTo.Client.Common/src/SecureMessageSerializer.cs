/*
 * Reads and writes a container that holds, in order, a fixed prefix, a header property bag, an
 * AES-encrypted body property bag, and length-prefixed attachment data. To write, EncodeBody runs
 * first. It fills the body bag from the Message, writes the encrypted body and embedded
 * attachments, and records a SHA-512 over everything after the header. EncodeHeader then writes
 * the prefix, metadata, recipient hashes and that hash at stream position 0. To read, DecodeHeader
 * checks the prefix and version and can verify the hash, and DecodeBody decrypts the body and
 * rebuilds Message fields. SeekToAttachment and DecodeAttachment then rely on the attachment
 * offset that DecodeBody records in instance state.
 */
namespace PritaTo.Client.Common;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;

/// <summary>
/// Serializes a message to/from the SecureData version 3.0 message format.
/// </summary>
public class SecureMessageSerializer : IDisposable
{
    private static byte[] SENDIT_KEY = new byte[]
    {
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0, (byte)0,
        (byte)0
    };

    /// <summary>
    /// The message being read into or written from; decoding fills its ID, body, subject,
    /// recipients and attachments, while encoding reads those same properties.
    /// </summary>
    protected PritaTo.Client.Common.DataContracts.Message _message;
    protected ClientContext _clientContext;
    /// <summary>
    /// Pickup ID taken from the header on decode, or the message ID when the header carries none.
    /// </summary>
    protected string _pickupId;
    /// <summary>
    /// A non-null _header tells DecodeBody that DecodeHeader has already run, so the header is not
    /// decoded and verified twice.
    /// </summary>
    protected PropertyBag _header;
    protected PropertyBag _body;
    /// <summary>
    /// Resolves storage object IDs to streams, both for remote attachments on decode and for
    /// embedded attachments being encoded.
    /// </summary>
    private IStorageObjectResolver _storageResolver;
    /// <summary>
    /// Absolute stream offset where the body section starts: the position after the header size int
    /// plus that declared size.
    /// </summary>
    protected long _headerSize;
    /// <summary>
    /// Offset of the first attachment's length prefix, set by DecodeBody; zero means the body has
    /// not been decoded yet, which SeekToAttachment checks.
    /// </summary>
    protected long _attachmentsStart;
    /// <summary>
    /// SHA-512 over everything after the header, set by EncodeBody or ComputeBodyHash and required
    /// by EncodeHeader.
    /// </summary>
    protected byte[] _bodyHash;
    /// <summary>
    /// Punctuation that ScrubFileName keeps in attachment names besides letters and digits; every
    /// other character becomes an underscore.
    /// </summary>
    private static readonly char[] ALLOWED_SYMBOLS = new[] { '-', '_', '$', '(', ' ', ')', '+', '.', ',', '?', '=', '^', '%', '@', '!' };
    private AttachmentCompressionMethod _attachmentCompressionMethod;

    /// <summary>
    /// Set from the header's draft flag on decode; when true, DecodeBody also rebuilds the
    /// recipient list and EncodeHeader writes the flag.
    /// </summary>
    public bool SerializeAsDraft { get; set; }
    public AttachmentCompressionMethod AttachmentCompressionMethod
    {
        get { return _attachmentCompressionMethod; }
        set { _attachmentCompressionMethod = value; }
    }

    public PritaTo.Client.Common.DataContracts.Message Message
    {
        get { return _message; }
        set { _message = value; }
    }

    public string PickupID
    {
        get { return _pickupId; }
    }

    /// <summary>
    /// Only stores its arguments; nothing is read or written until one of the encode or decode
    /// methods runs.
    /// </summary>
    public SecureMessageSerializer(DataContracts.Message message, ClientContext clientContext, IStorageObjectResolver storageResolver)
    {
        _message = message;
        _clientContext = clientContext;
        _storageResolver = storageResolver;
    }

    /// <summary>
    /// Decodes just the header portion of a container stream.  Reads the immutable header fields, where the message ID assigned by the server
    /// is stored.  The _header field can then be retrieved to get arbitrary ancillary info.
    /// </summary>
    /// <param name="inputStream"></param>
    /// <param name="verifyIntegrity">true to verify the message body computed hash, false to bypass.</param>
    public void DecodeHeader(Stream inputStream, bool verifyIntegrity)
    {
        // Rewinds because the prefix, version and header size are always at offset 0.
        inputStream.Position = 0L;

        var strmHelper = new StreamHelper(inputStream);

        var bFormatId = strmHelper.ReadBytes(4);

        // The four prefix bytes must spell SLSD; anything else is recorded as the SFL format on
        // the message and then rejected.
        if (bFormatId[0] == 'S' && bFormatId[1] == 'L' && bFormatId[2] == 'S' && bFormatId[3] == 'D')
        {
            _message.PackageFormat = PackageFormat.SENDIT;

            // The version is the int right after the prefix and must equal 30, the value
            // EncodeHeader writes.
            var iFormatVersion = strmHelper.ReadInt();
            if (iFormatVersion != 30)  // version of the format!
            {
                throw ValidationFault.New("MessageData", "Invalid data format version.", ValidationReason.Incompatible);
            }

            // sizes
            var iHeaderSize = strmHelper.ReadInt();

            // Calculate where header ends and body begins for later seeking to Attachments
            _headerSize = inputStream.Position + iHeaderSize;
            // With the prefix, version and size ints taking 12 bytes, a declared header of 200
            // bytes puts _headerSize at 212, where the bag decoded here should end.
            _header = new PropertyBag();
            _header.Decode(inputStream);

            if (verifyIntegrity)
            {
                // Only SHA-512 is understood; any other hash method throws Incompatible when
                // verification is requested.
                if (_header.GetElementShort((int)ElementID.eBodyHashMethod) == (short)BodyHashMethod.SHA512)
                {
                    using (SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider())
                    {
                        // Hashes from the end of the header bag to the end of the stream, covering
                        // the body sizes, body and attachment records that EncodeBody hashed; this
                        // leaves the stream at its end, so DecodeBody seeks back to _headerSize.
                        var computedHash = sha512.ComputeHash(inputStream);
                        var expectedHash = _header.GetElementBinary((int)ElementID.eBodyHash);
                        if (!StreamHelper.Equal(computedHash, expectedHash))
                        {
                            throw ValidationFault.New("MessageData", "Message hash check failed.  Data may be corrupt.", ValidationReason.Corruption);
                        }
                    }
                }
                else
                {
                    throw ValidationFault.New("MessageData", "Don't know how to check body hash.  May be due to version incompatibility, try ensuring that you have the latest version.", ValidationReason.Incompatible);
                }
            }

            // The server-assigned message ID replaces the message's ID only when the header has
            // one.
            if (_header.ElementExists((int)ElementID.eMessageID))
            {
                _message.ID = _header.GetElementString((int)ElementID.eMessageID);
            }

            // The draft flag is written only when true, so its absence leaves SerializeAsDraft at
            // its current value.
            if (_header.ElementExists((int)ElementID.eIsDraft))
            {
                this.SerializeAsDraft = _header.GetElementBoolean((int)ElementID.eIsDraft);
            }

            if (_header.ElementExists((int)ElementID.eServerURL))
            {
                _header.GetElementString((int)ElementID.eServerURL);   // server
            }

            /* product version */
            _header.GetElementShort((int)ElementID.eClientMajorVersion);
            _header.GetElementShort((int)ElementID.eClientMinorVersion);
            _header.GetElementInt((int)ElementID.eClientBuild);
            _header.GetElementInt((int)ElementID.eRecipientOptions);


            var recipientHash = _header.GetElementBinary((int)ElementID.eRecipientHashes);

            // Falls back to the message ID when no pickup ID was written.
            if (_header.ElementExists((int)ElementID.ePickupID))
            {
                this._pickupId = _header.GetElementString((int)ElementID.ePickupID);
            }
            else
            {
                this._pickupId = _message.ID;
            }
        }
        else
        {
            _message.PackageFormat = PackageFormat.SFL;
            throw ValidationFault.New("MessageData", "Unsupported file format type, SFL", ValidationReason.Incompatible);
        }
    }

    /// <summary>
    /// Decodes a message from a stream.
    /// </summary>
    public void DecodeBody(Stream inputStream)
    {
        // Decodes and verifies the header first when it has not been read, since the body offset
        // and draft flag come from it.
        if (_header == null)
        {
            this.DecodeHeader(inputStream, true);
        }

        _body = new PropertyBag();

        StreamHelper strmHelper = new StreamHelper(inputStream);

        if (_message.PackageFormat == PackageFormat.SENDIT)
        {
            // Seeks explicitly because header verification may have consumed the stream to its
            // end.
            inputStream.Position = _headerSize;
            // Two ints precede the body: its plain encoded size and its size after encryption
            // padding.
            int iContentsDataSize = strmHelper.ReadInt();

            int iEncryptedContentsDataSize = strmHelper.ReadInt();

            // The scheme and key must already be set on the message by the caller; this method
            // does not read them from the container.
            if (_message.EncryptionScheme == null)
            {
                throw ValidationFault.New("EncryptionScheme", "EncryptionScheme is required to decode a message.", ValidationReason.MissingValue);
            }
            else if (_message.EncryptionScheme == EncryptionScheme.None)
            {
                // An unencrypted body has no padding, so both sizes must match and the bag must
                // consume exactly that many bytes.
                if (iEncryptedContentsDataSize != iContentsDataSize)
                    throw ValidationFault.New("MessageData", "Inconsistant body sizes.", ValidationReason.Corruption);

                long start = inputStream.Position;
                _body.Decode(inputStream);
                
                if (inputStream.Position - start != iContentsDataSize)
                    throw ValidationFault.New("MessageData", "Invalid body size.", ValidationReason.Corruption);
            }
            else if (_message.EncryptionScheme == EncryptionScheme.AES)
            {
                // CBC with zero padding and the IV derived from the key by GenerateIV, matching
                // what EncodeBody uses.
                var secureDataAesProvider = new AesCryptoServiceProvider();
                secureDataAesProvider.Mode = CipherMode.CBC;
                secureDataAesProvider.Padding = PaddingMode.Zeros;

                var iv = GenerateIV(_message.EncryptionKey!);

                using (var transform = secureDataAesProvider.CreateDecryptor(_message.EncryptionKey, iv))
                {
                    // Write an encrypted stream out the data
                    var cryptoStream = new CryptoStream(inputStream, transform, CryptoStreamMode.Read);
                    long start = inputStream.Position;
                    _body.Decode(cryptoStream);
                    // Compares raw bytes taken from the underlying stream with the padded size;
                    // for a 100-byte body that is 112.
                    if (inputStream.Position - start != iEncryptedContentsDataSize)
                        throw ValidationFault.New("MessageData", "Invalid encrypted body size.", ValidationReason.Corruption);
                }
            }
            else
            {
                throw ValidationFault.New("MessageData", "Invalid encryption format", ValidationReason.Incompatible);
            }
        }
        else
        {
            throw ValidationFault.New("MessageData", "Invalid body format identifier", ValidationReason.Incompatible);
        }

        // The next bytes are the first attachment's 8-byte length prefix, where SeekToAttachment
        // starts counting.
        _attachmentsStart = inputStream.Position;
        int recipientOption = _body.GetElementInt((int)ElementID.eRecipientOptions);
        _message.Body = _body.GetElementString((int)ElementID.eContents);
        _message.BodyFormat = (ContentFormat)_body.GetElementInt((int)ElementID.eContentFormat)!;
        _message.Subject = _body.GetElementString((int)ElementID.eSubject);

        // Recipients are restored only for drafts; their fields use a stride of 100, so recipient
        // i = 1 reads its type from 3000100 and its address from 3000102.
        if (this.SerializeAsDraft)
        {
            int numRecipients = _body.GetElementInt((int)ElementID.eNumRecipients);
            _message.Recipients = new List<Recipient>(numRecipients);
            for (int i = 0; i < numRecipients; i++)
            {
                var rec = new Recipient();
                rec.RecipientType = (RecipientType)_body.GetElementInt((int)ElementID.eRecipientType1 + i * 100)!;
                rec.EmailAddress = _body.GetElementString((int)ElementID.eRecipientRecipientID1 + i * 100);
                _message.Recipients.Add(rec);
            }
        }

        // A body without a compression element is read as uncompressed.
        if (_body.ElementExists((int)ElementID.eAttachmentCompressionMethod))
        {
            this._attachmentCompressionMethod = (AttachmentCompressionMethod)_body.GetElementShort((int)ElementID.eAttachmentCompressionMethod)!;
        }
        else
        {
            this._attachmentCompressionMethod = AttachmentCompressionMethod.NONE;
        }

        // Attachment fields use a stride of 10 from 2000000, so attachment i = 2 reads name
        // 2000020, size 2000024 and remote object ID 2000028; a zero count leaves Attachments as
        // it was.
        int numAttachments = _body.GetElementInt((int)ElementID.eNumAttachments);
        if (numAttachments > 0)
        {
            _message.Attachments = new List<Attachment>();
            for (int ix = 0; ix < numAttachments; ix++)
            {
                var attch = new Attachment();
                attch.Index = ix;
                attch.Name = _body.GetElementString((int)(ElementID.eAttachmentFileName1 + (ix * 10)));
                if (_body.ElementExists((int)ElementID.eAttachmentContentID + ix * 10))
                {
                    attch.CID = _body.GetElementString((int)(ElementID.eAttachmentContentID + ix * 10));
                }
                attch.ModifiedDateTime = _body.GetElementDateTime((int)(ElementID.eAttachmentDateTime + (ix * 10)));
                // A missing size fails the whole decode, since the size is required to handle the
                // attachment's data.
                if (_body.ElementExists((int)ElementID.eAttachmentSize + ix * 10))
                {
                    attch.Size = _body.GetElementLong((int)(ElementID.eAttachmentSize + (ix * 10)));
                }
                else
                {
                    throw ValidationFault.New("MessageData", "Attachment data invalid.", ValidationReason.MissingValue);
                }
                // Without a per-attachment scheme, the attachment inherits the message's scheme
                // and key; a null message scheme becomes the value -1.
                if (_body.ElementExists((int)ElementID.eAttachmentEncryptionScheme + (ix * 10)))
                {
                    attch.EncryptionScheme = (EncryptionScheme)_body.GetElementShort((int)(ElementID.eAttachmentEncryptionScheme + (ix * 10)))!;
                    
                    // This should almost never be present; older message format had no encryption for attachment
                    if (_body.ElementExists((int)ElementID.eAttachmentEncryptionKey + ix * 10))
                    {
                        attch.EncryptionKey = _body.GetElementBinary((int)(ElementID.eAttachmentEncryptionKey + (ix * 10)));
                    }
                }
                else
                {
                    attch.EncryptionScheme = (EncryptionScheme)(_message.EncryptionScheme.HasValue ? (int)_message.EncryptionScheme.Value : -1);
                    attch.EncryptionKey = _message.EncryptionKey;
                }
                // A remote object ID marks data held in storage rather than after the body, and
                // DecodeAttachment then opens it through the storage resolver.
                if (_body.ElementExists((int)ElementID.eAttachmentRemoteObjectID + (ix * 10)))
                {
                    attch.TransferMethod = AttachmentTransferMethod.Remote;
                    attch.StorageObjectID = _body.GetElementString((int)(ElementID.eAttachmentRemoteObjectID + (ix * 10)));
                }
                else
                {
                    attch.TransferMethod = AttachmentTransferMethod.Embedded;
                }
                _message.Attachments.Add(attch);
            }
        }
    }

    /// <summary>
    /// Decodes a single attachment from a stream, must call Decode() on a non-attachment portion of container stream first
    /// otherwise attachment start position will be unknown.
    /// </summary>
    public void DecodeAttachment(int index, Stream messageInputStream, Stream outputStream)
    {
        // Requires DecodeBody to have filled Attachments; an index outside the list throws from
        // the list indexer.
        if (this.Message.Attachments == null)
        {
            throw new ArgumentOutOfRangeException("This message does not have an attachments.");
        }

        DecodeAttachment(this.Message.Attachments[index], messageInputStream, outputStream);
    }

    public void DecodeAttachment(Attachment attachment, Stream messageInputStream, Stream outputStream)
    {
        // Embedded attachments have no storage object ID and are read from the message stream at
        // their offset; the others are opened from storage, and that stream is disposed after
        // copying.
        if (string.IsNullOrEmpty(attachment.StorageObjectID))
        {
            if (messageInputStream == null)
            {
                throw new ArgumentNullException("messageInputStream", "Message input stream is required to decode attachment.");
            }

            SeekToAttachment(attachment.Index, messageInputStream);

            DecryptAttachment(attachment, messageInputStream, outputStream);
        }
        else
        {
            using (var stream = _storageResolver.GetObjectStream(attachment.StorageObjectID))
            {
                DecryptAttachment(attachment, stream, outputStream);
            }
        }
    }

    /// <summary>
    /// Returns the target's length prefix and leaves the stream just past it. Each record is a long
    /// size followed by that many bytes, so with sizes 112 and 48, index 1 reads 112, skips 112
    /// bytes, reads 48 and returns 48; remote records have size 0.
    /// </summary>
    public long SeekToAttachment(int attachmentIndex, Stream messageInputStream)
    {
        // A zero offset means the body was never decoded, so it is decoded now to learn where
        // attachments begin.
        if (_attachmentsStart == 0)
        {
            this.DecodeBody(messageInputStream);
        }

        var strmHelper = new StreamHelper(messageInputStream);

        messageInputStream.Seek(_attachmentsStart, SeekOrigin.Begin);

        long attachmentSize = strmHelper.ReadLong();
        for (int i = 0; i < attachmentIndex; i++)
        {
            messageInputStream.Seek(attachmentSize, SeekOrigin.Current);
            attachmentSize = strmHelper.ReadLong();
        }
        return attachmentSize; // Current pos = Start of attachment header
    }

    /// <summary>
    /// Copies the whole decoded attachment to the output; leaveOpen keeps the source stream open
    /// for whoever owns it.
    /// </summary>
    private static void DecryptAttachment(Attachment attachment, Stream attachmentStream, Stream outputStream)
    {
        using (var stream = new AttachmentDecodeStream(attachmentStream, leaveOpen: true, attachment))
        {
            StreamHelper.CopyStream(outputStream, stream);
        }
    }

    #region Encoding to SD

    /// <summary>
    /// Stored as a short in the header's hash method element; 0 means SHA-512.
    /// </summary>
    public enum BodyHashMethod : short
    {
        SHA512 = 0,
    }

    /// <summary>
    /// Hashes from the stream's current position to its end, giving EncodeHeader a body hash
    /// without running EncodeBody.
    /// </summary>
    public void ComputeBodyHash(Stream stream)
    {
        using (SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider())
        {
            _bodyHash = sha512.ComputeHash(stream);
        }
    }

    /// <summary>
    /// Encodes header.  Should be called after Encode() encodes the body.  Header is encoded first in stream,
    /// must seek back to start of stream after this method is called in order to write out rest of data.
    /// </summary>
    public void EncodeHeader(Stream outputStream, string? pickupID = null)
    {
        // The header embeds the body hash, so EncodeBody or ComputeBodyHash must have run first on
        // this instance.
        if (_bodyHash == null)
        {
            throw new InvalidOperationException("Must call EncodeBody() first to compute body hash.");
        }

        var strmHelper = new StreamHelper(outputStream);
        // Writes from offset 0: four prefix bytes, the version int 30, the header size int, then
        // the header bag, the same order DecodeHeader reads.
        outputStream.Position = 0L;

        // format
        strmHelper.PutByte((byte)'S');
        strmHelper.PutByte((byte)'L');
        strmHelper.PutByte((byte)'S');
        strmHelper.PutByte((byte)'D');

        strmHelper.PutInt(30);

        PropertyBag headerBag = new PropertyBag();
        if (_message.ID != null)
        {
            headerBag.SetElementString((int)ElementID.eMessageID, _message.ID);
        }
        if (this.SerializeAsDraft)
        {
            headerBag.SetElementBoolean((int)ElementID.eIsDraft, this.SerializeAsDraft);
        }
        if (_clientContext != null && _clientContext.ServerUrl != null)
        {
            headerBag.SetElementString((int)ElementID.eServerURL, _clientContext.ServerUrl.ToString());
        }

        // Client version numbers come from the executing assembly, with major and minor cast to
        // short.
        System.Version assemblyVer = Assembly.GetExecutingAssembly().GetName().Version;
        headerBag.SetElementShort((int)ElementID.eClientMajorVersion, (short)assemblyVer.Major);
        headerBag.SetElementShort((int)ElementID.eClientMinorVersion, (short)assemblyVer.Minor);
        headerBag.SetElementInt((int)ElementID.eClientBuild, assemblyVer.Build);
        headerBag.SetElementInt((int)ElementID.eClientRevision, assemblyVer.Revision);
        // Options are recomputed from the current recipients and scheme, giving the same value
        // PrepareBody puts in the body.
        int iRecipientOptions = RecipientOptions;
        headerBag.SetElementInt((int)ElementID.eRecipientOptions, iRecipientOptions);

        short shBodyHashMethod = (short)BodyHashMethod.SHA512;
        headerBag.SetElementShort((int)ElementID.eBodyHashMethod, shBodyHashMethod);
        headerBag.SetElementBinary((int)ElementID.eBodyHash, _bodyHash);

        // Null or empty pickup IDs are omitted, so DecodeHeader falls back to the message ID.
        if (!string.IsNullOrEmpty(pickupID))
        {
            headerBag.SetElementString((int)ElementID.ePickupID, pickupID);
        }

        // Collects 4 bytes per recipient in list order, then 4 for the sender, into one binary
        // element.
        MemoryStream recipientIds = new MemoryStream();
        foreach (var rec in _message.Recipients)
        {
            // Addresses are lowercased and ASCII-encoded before hashing, so letter case does not
            // change the hash; characters outside ASCII become '?' under Encoding.ASCII.
            string lowerEmailAddress = rec.EmailAddress.ToLower();

            var emailBytes = Encoding.ASCII.GetBytes(lowerEmailAddress);
            var recipientHash = AdlerHash.Compute(emailBytes, 0, emailBytes.Length); // these use 32 bit adlers to enable compat with SLS 1.0
            byte[] recipientIDByte = new byte[4];
            // Stores the 32-bit hash big-endian: a hash of 0x11223344 becomes bytes 11 22 33 44.
            recipientIDByte[3] = (byte)((recipientHash) & 0xff);
            recipientIDByte[2] = (byte)((recipientHash >> 8) & 0xff);
            recipientIDByte[1] = (byte)((recipientHash >> 16) & 0xff);
            recipientIDByte[0] = (byte)((recipientHash >> 24) & 0xff);

            recipientIds.Write(recipientIDByte, 0, 4);
        }

        // from
        {
            // The sender's hash is built the same way and appended last, so N recipients yield 4N
            // + 4 bytes.
            var fromEmailAddress = Encoding.ASCII.GetBytes(_message.From.EmailAddress.ToLower());
            var fromRecipientHash = AdlerHash.Compute(fromEmailAddress, 0, fromEmailAddress.Length);
            byte[] fromIDByte = new byte[4];
            fromIDByte[3] = (byte)((fromRecipientHash) & 0xff);
            fromIDByte[2] = (byte)((fromRecipientHash >> 8) & 0xff);
            fromIDByte[1] = (byte)((fromRecipientHash >> 16) & 0xff);
            fromIDByte[0] = (byte)((fromRecipientHash >> 24) & 0xff);
            recipientIds.Write(fromIDByte, 0, 4);
            headerBag.SetElementBinary((int)ElementID.eRecipientHashes, recipientIds.ToArray());

            // The size int is written before the bag, and the bag must then write exactly that
            // many bytes, because DecodeHeader uses the size to find the body start.
            int iHeaderSize = (int)headerBag.ComputeEncodedSize(true);
            strmHelper.PutInt(iHeaderSize);

            long posBefore = outputStream.Position;
            headerBag.Encode(outputStream, true);
            if (outputStream.Position - posBefore != iHeaderSize)
                throw new InvalidDataException("Error encoding header - size mismatch.");
        }
    }

    public void EncodeBody(Stream outputStream)
    {
        // A null or zero package format defaults to SENDIT; any other format is rejected.
        if (_message.PackageFormat == null || _message.PackageFormat == 0)
        {
            _message.PackageFormat = PackageFormat.SENDIT;
        }

        if (_message.PackageFormat != PackageFormat.SENDIT)
        {
            throw new ArgumentException("Invalid FileFormat " + _message.PackageFormat.ToString());
        }

        _body = new PropertyBag();
        Dictionary<string, Stream>? encryptedAttachmentStreams = null;

        try
        {

            // Fills the body bag and opens each embedded attachment's stream; the finally block
            // disposes those streams even when encoding throws.
            PrepareBody(out encryptedAttachmentStreams);

            // Everything written through hashStream reaches the output and is hashed: the two size
            // ints, the encrypted body and every attachment record.
            using (SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider())
            using (CryptoStream hashStream = new CryptoStream(new PassThroughStream(outputStream), sha512, CryptoStreamMode.Write))
            {
                StreamHelper writer = new StreamHelper(hashStream);

                // The plain size is computed before encoding, written as an int, and used to
                // derive the padded size.
                long iContentsDataSize = _body.ComputeEncodedSize(true);

                writer.PutInt((int)iContentsDataSize);

                // Only AES bodies can be encoded; None and unknown schemes throw.
                if (_message.EncryptionScheme == EncryptionScheme.None)
                {
                    throw new ArgumentException("Encryption scheme must be AES.");
                }
                else if (_message.EncryptionScheme == EncryptionScheme.AES)
                {
                    // Rounds the body size up to the 16-byte AES block: 100 becomes 112, and 96
                    // stays 96.
                    long iEncryptedContentsDataSize = GetEncryptedSize(iContentsDataSize, _message.EncryptionScheme!.Value, _message.EncryptionKey!.Length);

                    writer.PutInt((int)iEncryptedContentsDataSize);

                    var secureDataAesProvider = new AesCryptoServiceProvider();
                    secureDataAesProvider.Mode = CipherMode.CBC;
                    secureDataAesProvider.Padding = PaddingMode.Zeros;


                    // Encryption uses the same CBC mode, zero padding and key-derived IV that
                    // DecodeBody uses to decrypt.
                    using (var transform = secureDataAesProvider.CreateEncryptor(_message.EncryptionKey, GenerateIV(_message.EncryptionKey!)))
                    {
                        // Write an encrypted stream out the data
                        using (var cryptoStream = new CryptoStream(new PassThroughStream(hashStream), transform, CryptoStreamMode.Write))
                        {
                            long start = outputStream.Position;
                            _body.Encode(cryptoStream, true);
                            // Flushing writes the last padded block, so the output length can be
                            // checked against the padded size.
                            cryptoStream.FlushFinalBlock();
                            if (outputStream.Position - start != iEncryptedContentsDataSize)
                                throw new InvalidDataException("Mismatched encrypted body size.");
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid encryption scheme");
                }

                // Stream encrypted attachments here
                if (_message.Attachments != null)
                {
                    int ix = 0;
                    foreach (var attch in _message.Attachments)
                    {
                        // Remote attachments get a zero length prefix, so readers step over them
                        // without any data.
                        if (attch.TransferMethod == AttachmentTransferMethod.Remote)
                        {
                            writer.PutLong(0);
                        }
                        else if (attch.TransferMethod == AttachmentTransferMethod.Embedded)
                        {
                            if (attch.EncryptionScheme == EncryptionScheme.AES)
                            {
                                // Encrypt is always 16 block, need to compute a padding offset
                                long unpaddedSize = attch.Size;
                                // Pads to the AES block as GetEncryptedSize does: a 1000-byte
                                // attachment gets 8 bytes of padding, and a 112-byte one gets
                                // none.
                                long padding = 16 - unpaddedSize % 16;
                                if (padding == 16)
                                    padding = 0;

                                // Paddedsize is decrypted stream size
                                long paddedSize = unpaddedSize + padding;
                                writer.PutLong(paddedSize);

                                long start = outputStream.Position;

                                // Embedded attachments are looked up by storage object ID among
                                // the streams PrepareBody opened.
                                if (string.IsNullOrEmpty(attch.StorageObjectID)) throw ValidationFault.New("StorageObjectID", "Attachments must come from storage stream for encoding.", ValidationReason.MissingValue);
                                var attachmentStream = encryptedAttachmentStreams[attch.StorageObjectID];

                                StreamHelper.CopyStream(hashStream, attachmentStream);

                                long writePos = outputStream.Position;
                                // The copied stream must produce exactly the padded size, since
                                // readers use each length prefix to locate later attachments.
                                if (writePos - start != paddedSize)
                                    throw new InvalidDataException("Mismatched encrypted attachment size.  Actual: " + (writePos - start) + ", Expected: " + paddedSize + ", " + attachmentStream.GetType().ToString());
                            }
                            else if (attch.EncryptionScheme == EncryptionScheme.None)
                            {
                                throw new ArgumentException("Encryption scheme must be AES.");
                            }
                            else
                            {
                                throw new ArgumentException("Invalid encryption method for attachment encoding.");
                            }
                        }
                        else
                        {
                            throw new ArgumentException("AttachmentTransferMethod must be explicitly set before encoding.");
                        }
                        ++ix;
                    }
                }

                // Completing the hash stream finalizes SHA-512, so the hash can be stored for
                // EncodeHeader.
                hashStream.FlushFinalBlock();
                _bodyHash = sha512.Hash;

            }
        }
        finally
        {
            if (encryptedAttachmentStreams != null && encryptedAttachmentStreams.Count > 0)
            {
                foreach (var stream in encryptedAttachmentStreams)
                {
                    stream.Value.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Element IDs in the property bags. IDs from 1000 up are written only to the header bag, while
    /// eRecipientOptions goes to both bags. Per-attachment IDs add index times 10 to the 2000000
    /// bases, and per-recipient IDs add index times 100 to the 3000000 bases.
    /// </summary>
    protected enum ElementID
    {
        eRecipientOptions = 2,
        eRandomNumber = 5,
        eContents = 6,
        eContentFormat = 7,
        eSubject = 8,
        eNumRecipients = 9,
        eNumAttachments = 10,
        eOnBehalfOfEMailAddress = 13,
        eOnBehalfOfDemographics = 14,

        eAttachmentCompressionMethod = 20,

        eMessageID = 1000,
        eServerURL = 1003,
        eRecipientHashes = 1004,
        eClientMajorVersion = 1005,
        eClientMinorVersion = 1006,
        eClientBuild = 1007,
        eClientRevision = 1008,
        eBodyHash = 1009,
        eBodyHashMethod = 1010,
        ePickupID = 1011,
        eIsDraft = 1012,

        eAttachmentFileName1 = 2000000,
        eAttachmentDateTime = 2000001,
        eAttachmentAttributes = 2000002,
        eAttachmentSize = 2000004,
        eAttachmentContentID = 2000005,
        eAttachmentEncryptionScheme = 2000006,
        eAttachmentEncryptionKey = 2000007,
        eAttachmentRemoteObjectID = 2000008,

        eRecipientType1 = 3000000,
        eRecipientIsGroup1 = 3000001,
        eRecipientRecipientID1 = 3000002,
    }

    /// <summary>
    /// Prepares for body encoding, resolving attachments and encrypting them if they are not pre-encrypted.
    /// </summary>
    private void PrepareBody(out Dictionary<string, Stream> encryptedAttachmentStreams)
    {
        // Recipient fields are written for every message, though DecodeBody reads them back only
        // for drafts.
        _body.SetElementInt((int)ElementID.eRecipientOptions, RecipientOptions);
        _body.SetElementInt((int)ElementID.eRandomNumber, 0);
        _body.SetElementString((int)ElementID.eContents, _message.Body);
        // A null body format is written as 1.
        _body.SetElementInt((int)ElementID.eContentFormat, _message.BodyFormat == null ? 1 : (int)_message.BodyFormat);
        _body.SetElementString((int)ElementID.eSubject, _message.Subject);
        _body.SetElementInt((int)ElementID.eNumRecipients, _message.Recipients.Count);
        for (int i = 0; i < _message.Recipients.Count; i++)
        {
            var rec = _message.Recipients[i];
            _body.SetElementInt((int)ElementID.eRecipientType1 + (i * 100), (int)rec.RecipientType);
            _body.SetElementBoolean((int)ElementID.eRecipientIsGroup1 + (i * 100), false);
            _body.SetElementString((int)ElementID.eRecipientRecipientID1 + (i * 100), rec.EmailAddress);
        }

        // Created before any attachment work, so EncodeBody always receives a dictionary it can
        // dispose from.
        encryptedAttachmentStreams = new Dictionary<string, Stream>();

        if (_message.Attachments != null && _message.Attachments.Count > 0)
        {
            _body.SetElementInt((int)ElementID.eNumAttachments, _message.Attachments.Count);
            for (int i = 0; i < _message.Attachments.Count; i++)
            {
                var att = _message.Attachments[i];
                string? fileName = att.Name;
                fileName = ScrubFileName(fileName);

                _body.SetElementString((int)ElementID.eAttachmentFileName1 + (i * 10), fileName);
                _body.SetElementDateTime((int)ElementID.eAttachmentDateTime + (i * 10), att.ModifiedDateTime);
                _body.SetElementInt((int)ElementID.eAttachmentAttributes + (i * 10), 0);
                _body.SetElementLong((int)ElementID.eAttachmentSize + (i * 10), att.Size);
                if (!string.IsNullOrEmpty(att.CID))
                {
                    _body.SetElementString((int)ElementID.eAttachmentContentID + (i * 10), att.CID);
                }
                // Remote attachments record only their object ID; embedded ones are opened now and
                // keyed by storage object ID, so two embedded attachments sharing an ID make Add
                // throw.
                if (att.TransferMethod == AttachmentTransferMethod.Remote)
                {
                    _body.SetElementString((int)ElementID.eAttachmentRemoteObjectID + (i * 10), att.StorageObjectID);
                }
                else
                {
                    // This call may switch the attachment to AES with a new key, so it must run
                    // before the scheme and key are written below.
                    var stream = UpdateAndMakeEncryptedAttachmentStream(att, _storageResolver);
                    encryptedAttachmentStreams.Add(att.StorageObjectID, stream);
                }

                _body.SetElementShort((int)ElementID.eAttachmentEncryptionScheme + (i * 10), (short)att.EncryptionScheme);
                if (att.EncryptionKey != null)
                {
                    _body.SetElementBinary((int)ElementID.eAttachmentEncryptionKey + (i * 10), att.EncryptionKey);
                }
            }
        }
        else
        {
            _body.SetElementInt((int)ElementID.eNumAttachments, 0);
        }

        if (_message.OnBehalfOf != null)
        {
            _body.SetElementString((int)ElementID.eOnBehalfOfEMailAddress, _message.OnBehalfOf.EmailAddress);
        }

        // This condition holds on every call, since EncodeBody rejects other formats before
        // calling PrepareBody.
        if (_message.PackageFormat == PackageFormat.SENDIT)
        {
            _body.SetElementShort((int)ElementID.eAttachmentCompressionMethod, (short)_attachmentCompressionMethod);
        }
    }

    /// <summary>
    /// An attachment marked None is switched in place to AES with a fresh 32-byte key and wrapped
    /// in an encoding stream that owns the storage stream. Any other scheme is treated as already
    /// encrypted, and its storage stream is returned as is.
    /// </summary>
    public static Stream UpdateAndMakeEncryptedAttachmentStream(Attachment info, IStorageObjectResolver storageResolver)
    {
        Stream attachStream;
        if (info.EncryptionScheme == EncryptionScheme.None)
        {
            info.EncryptionScheme = EncryptionScheme.AES;
            info.EncryptionKey = GenerateEncryptionKey(info.EncryptionScheme);
            attachStream = new AttachmentEncodeStream(storageResolver.GetObjectStream(info.StorageObjectID), leaveOpen: false, info);
        }
        else
        {
            attachStream = storageResolver.GetObjectStream(info.StorageObjectID);
        }
        return attachStream;
    }

    private string ScrubFileName(string fileName)
    {
        // Builds the name one character at a time; Char.IsLetterOrDigit also accepts non-Latin
        // letters, and 'a/b:c.txt' becomes 'a_b_c.txt'.
        string clean = "";
        foreach (char c in fileName)
        {
            if (Char.IsLetterOrDigit(c))
            {
                clean += c;
            }
            else if (ALLOWED_SYMBOLS.Contains(c))
            {
                clean += c;
            }
            else
            {
                clean += "_";
            }
        }
        return clean;
    }

    /// <summary>
    /// Only AES is supported and yields 32 random bytes, the single key length GetEncryptedSize
    /// accepts.
    /// </summary>
    public static byte[] GenerateEncryptionKey(EncryptionScheme scheme)
    {
        var rng = new RNGCryptoServiceProvider();

        byte[] key;
        if (scheme == EncryptionScheme.AES)
        {
            key = new byte[32];
        }
        else
        {
            throw new ArgumentException("Invalid encryption scheme");
        }
        rng.GetBytes(key);

        return key;
    }

    /// <summary>
    /// The IV is the ECB encryption of a fixed 16-byte block under the key, so one key always
    /// yields the same IV and a decoder recomputes it from the key alone.
    /// </summary>
    public static byte[] GenerateIV(byte[] encryptionKey)
    {
        int[] inputArray = new int[] { 'A', 'K', 'E', 'F', 'F', 'F', 'A', 'A', 'A', 'B', '@', '$', 'f', '2', '2', 'F' };

        var aesProv = new AesCryptoServiceProvider();
        aesProv.Mode = CipherMode.ECB;
        using (var transform = aesProv.CreateEncryptor(encryptionKey, null))
        {
            byte[] iv = new byte[16];
            byte[] inputArray2 = new byte[16]
            {

            (byte)inputArray[0],
            (byte)inputArray[1],
            (byte)inputArray[2],
            (byte)inputArray[3],
            (byte)inputArray[4],
            (byte)inputArray[5],
            (byte)inputArray[6],
            (byte)inputArray[7],
            (byte)inputArray[8],
            (byte)inputArray[9],
            (byte)inputArray[10],
            (byte)inputArray[11],
            (byte)inputArray[12],
            (byte)inputArray[13],
            (byte)inputArray[14],
            (byte)inputArray[15]
            };
            transform.TransformBlock(inputArray2, 0, 16, iv, 0);

            return iv;
        }
    }

    /// <summary>
    /// Computes recipient options flags.
    /// </summary>
    public int RecipientOptions
    {
        get
        {
            int iRecipientOptions = 0;

            // Authentication is flagged unless every recipient has an explicit None method; with
            // no recipients All returns true, so the flag stays clear.
            if (!_message.Recipients.All(r => r.RequiredAuthMethod.HasValue && r.RequiredAuthMethod.Value == RecipientAuthMethod.None))
            {
                iRecipientOptions |= PritaTo.Client.Common.RecipientOptions.AuthenticationRequiredOnOpen;
            }

            // Return receipt is flagged as soon as any recipient asked for one.
            if (_message.Recipients.Any(r => r.NotifyOnReceipt.HasValue && r.NotifyOnReceipt.Value == true))
            {
                iRecipientOptions |= PritaTo.Client.Common.RecipientOptions.ReturnReceiptRequested;
            }

            // A null scheme counts as unencrypted, the same as None.
            if (_message.EncryptionScheme != null)
            {
                if (_message.EncryptionScheme != EncryptionScheme.None)
                {
                    iRecipientOptions |= PritaTo.Client.Common.RecipientOptions.IsEncrypted;
                }
            }

            return iRecipientOptions;
        }
    }

    public void Dispose()
    {
    }

    #endregion

    /// <summary>
    /// Only AES with a 32-byte key and a 16-byte block is known. The result is the size rounded up
    /// to a whole block, so 100 gives 112 and 0 stays 0.
    /// </summary>
    public static long GetEncryptedSize(long unencryptedSize, EncryptionScheme encryptionScheme, int keySizeBytes)
    {
        // Compute final size after the padding required for encryption.
        int blockLen;
        if (encryptionScheme == EncryptionScheme.AES)
        {
            if (keySizeBytes == 32)
            {
                blockLen = 16;
            }
            else
            {
                throw new ApplicationException("Unknown key size: " + keySizeBytes + " bytes.");
            }
        }
        else
        {
            throw new ApplicationException("Unknown encryption scheme: " + encryptionScheme.ToString());
        }
        long padding = blockLen - (unencryptedSize % blockLen);
        if (padding == blockLen) padding = 0;
        return unencryptedSize + padding;
    }


}
