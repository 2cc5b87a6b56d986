"""S3 stand-in (not part of the program): moto's S3 server, with one change.

moto takes an object's ACL only from the x-amz-acl / x-amz-grant-* headers of PUT ?acl and
ignores an AccessControlPolicy sent in the body, which is how the program sets a file's ACL.
For buckets moto already reads the body when no header gives an ACL; this launcher makes
objects do the same, through moto's own body parser.

Usage: PYTHONPATH=stubs/s3/pythonpath python3 stubs/s3/server.py -H 127.0.0.1 -p PORT
(stubs/s3/pythonpath holds only a link to Debian's flask_cors, which moto's server imports.)
"""
from moto import server
from moto.s3.responses import S3Response

_put_object_acl = S3Response.put_object_acl


def put_object_acl(self):
    # Headers first; without them the body's AccessControlPolicy, as for buckets. moto makes a
    # new S3Response for each request, so the override below serves this request only.
    if self._acl_from_headers(self.headers) is None and self.body:
        acl = self._acl_from_body()
        self._acl_from_headers = lambda headers: acl
    return _put_object_acl(self)


S3Response.put_object_acl = put_object_acl

if __name__ == "__main__":
    server.main()
