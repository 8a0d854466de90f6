// Native half of CryptoPPDotNet.RSAES_PKCS15: RSA with PKCS#1 v1.5 padding on Crypto++, reached
// through the DllImports of NativeMethods. No C++ exception leaves the exported functions: a
// failure returns -1 (or a null object), which the managed side turns into a CryptographicException.
#include <cryptopp/osrng.h>
#include <cryptopp/rsa.h>
#include <algorithm>

using namespace CryptoPP;

class CryptoPP_RSAES_PKCS15
{
public:
    // A fresh 1024-bit key pair, so the modulus is 128 bytes long.
    CryptoPP_RSAES_PKCS15() { m_privateKey.GenerateRandomWithKeySize(m_rng, 1024); }

    // The modulus or exponent of the own key, big-endian unsigned; returns its length and writes
    // it only when given a buffer.
    int GetPublicKey(bool exponent, byte* out) const
    {
        const Integer& value = exponent ? m_privateKey.GetPublicExponent() : m_privateKey.GetModulus();
        int size = (int)value.MinEncodedSize();
        if (out)
            value.Encode(out, size);
        return size;
    }

    // Another party's public key, big-endian unsigned as in .NET's RSAParameters.
    int SetPublicKey(const byte* modulus, int modulusLen, const byte* exponent, int exponentLen)
    {
        m_publicKey.Initialize(Integer(modulus, modulusLen), Integer(exponent, exponentLen));
        return 0;
    }

    // Encrypts to the key that was set (publicKey) or to the own key, in blocks of
    // (modulus length - 11) bytes, each giving one modulus-long block. Returns the output's
    // length and writes it only when given a buffer.
    int Encrypt(bool publicKey, const byte* in, int len, byte* out)
    {
        RSAES_PKCS1v15_Encryptor encryptor(publicKey ? m_publicKey : m_privateKey);
        int block = (int)encryptor.FixedMaxPlaintextLength(), cipher = (int)encryptor.FixedCiphertextLength();
        if (block <= 0)
            return -1;
        int blocks = (len + block - 1) / block;
        for (int i = 0; out && i < blocks; i++)
            encryptor.Encrypt(m_rng, in + i * block, std::min(block, len - i * block), out + i * cipher);
        return blocks * cipher;
    }

    // Decrypts modulus-long blocks with the own private key. Without a buffer it returns the
    // longest output the input can give; with one, the length written, or -1 for a block that
    // does not decrypt.
    int Decrypt(const byte* in, int len, byte* out)
    {
        RSAES_PKCS1v15_Decryptor decryptor(m_privateKey);
        int block = (int)decryptor.FixedMaxPlaintextLength(), cipher = (int)decryptor.FixedCiphertextLength();
        if (len % cipher != 0)
            return -1;
        if (!out)
            return len / cipher * block;
        int total = 0;
        for (int i = 0; i < len / cipher; i++)
        {
            DecodingResult result = decryptor.Decrypt(m_rng, in + i * cipher, cipher, out + total);
            if (!result.isValidCoding)
                return -1;
            total += (int)result.messageLength;
        }
        return total;
    }

private:
    AutoSeededRandomPool m_rng;
    RSA::PrivateKey m_privateKey;
    RSA::PublicKey m_publicKey;
};

template <class F> static int Guard(F f)
{
    try { return f(); }
    catch (...) { return -1; }
}

extern "C"
{
    CryptoPP_RSAES_PKCS15* create()
    {
        try { return new CryptoPP_RSAES_PKCS15(); }
        catch (...) { return nullptr; }
    }

    void destruct(CryptoPP_RSAES_PKCS15* p) { p->~CryptoPP_RSAES_PKCS15(); }

    void deallocate(CryptoPP_RSAES_PKCS15* p) { ::operator delete(p); }

    int GetPublicKey(CryptoPP_RSAES_PKCS15* p, bool exponent, byte* out)
    {
        return Guard([&] { return p->GetPublicKey(exponent, out); });
    }

    int SetPublicKey(CryptoPP_RSAES_PKCS15* p, const byte* modulus, int modulusLen, const byte* exponent, int exponentLen)
    {
        return Guard([&] { return p->SetPublicKey(modulus, modulusLen, exponent, exponentLen); });
    }

    int Encrypt(CryptoPP_RSAES_PKCS15* p, bool publicKey, const byte* in, int len, byte* out)
    {
        return Guard([&] { return p->Encrypt(publicKey, in, len, out); });
    }

    int Decrypt(CryptoPP_RSAES_PKCS15* p, const byte* in, int len, byte* out)
    {
        return Guard([&] { return p->Decrypt(in, len, out); });
    }
}
