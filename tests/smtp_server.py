# Test SMTP server for MailBaseTests: Debian's aiosmtpd on 127.0.0.1, writing what it receives
# into a Maildir. Given a certificate and key, it requires STARTTLS and the login test/geheim.
# Runs until its standard input is closed. Usage: smtp_server.py PORT MAILDIR [CERT KEY]
import ssl
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, maildir = int(sys.argv[1]), sys.argv[2]
options = {}
if len(sys.argv) > 4:
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    # Mono's TLS client offers only signature algorithms that OpenSSL refuses above level 0.
    context.set_ciphers('DEFAULT:@SECLEVEL=0')
    context.load_cert_chain(sys.argv[3], sys.argv[4])
    options = dict(tls_context=context, require_starttls=True, auth_required=True,
                   authenticator=lambda server, session, envelope, mechanism, auth:
                   AuthResult(success=(auth.login, auth.password) == (b'test', b'geheim')))

controller = Controller(Mailbox(maildir), hostname='127.0.0.1', port=port, **options)
controller.start()
print('ready', flush=True)
sys.stdin.read()
controller.stop()
